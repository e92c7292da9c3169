// Stands in for the maker's library AbLog: the log the program writes to.
// Free of WPF and Windows Forms types, so code taking an IAbLog also runs outside Windows.
using System;
using System.Collections.Generic;

namespace AbLog.Commons.Interfaces
{
    public interface IAbLog
    {
        void Debug(string message);

        void Info(string message);

        void Info(string message, Exception exception);

        void Warn(string message);

        void Warn(string message, Exception exception);

        void Error(string message);

        void Error(Exception exception);

        void Error(string message, Exception exception);

        /// <summary>
        /// A copy of the most recent lines, oldest first.
        /// </summary>
        List<string> FetchBufferedLogItems();
    }
}
