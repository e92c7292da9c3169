/*
 * Event data for a finished recorder command; Exception holds the failure, if there was one.
 */
using System;

namespace Schirmvideo.Win32Api
{
    public class ScreenRecorderCommandFinishedEventArgs : EventArgs
    {
        public Exception Exception { get; }

        public ScreenRecorderCommandFinishedEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }
}
