// Stands in for the maker's library AbLog: a log written line by line to a text file.
// Free of WPF and Windows Forms types, like IAbLog.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AbLog.Commons.Enumerations;
using AbLog.Commons.Interfaces;

namespace AbLog
{
    /// <summary>
    /// Each line is appended to the file at once, so the log needs no closing. Safe to use from
    /// several threads.
    /// </summary>
    public class Log : IAbLog
    {
        private readonly object _lock = new object();
        private readonly Queue<string> _buffer = new Queue<string>();
        private readonly AbLogLevel _minimumLevel;
        private readonly string _filePath;
        private readonly int _bufferSize;
        private readonly int _maxMessageLength;
        private readonly bool _includeThreadId;

        /// <param name="applicationName">Written in the header; null leaves it out.</param>
        /// <param name="version">Written in the header; null leaves it out.</param>
        /// <param name="minimumLevel">Lines below this level are skipped.</param>
        /// <param name="filePath">The log file; its folder is created.</param>
        /// <param name="bufferSize">How many recent lines FetchBufferedLogItems returns.</param>
        /// <param name="maxFileSizeKb">
        /// A file already larger than this is moved to "&lt;file&gt;.old" (replacing an older
        /// one) and a new file begun; -1 for no limit.
        /// </param>
        /// <param name="maxMessageLength">Longer messages are cut; -1 for no limit.</param>
        /// <param name="name">Names the log in the header; null leaves it out.</param>
        /// <param name="writeHeader">Starts with a line naming the log, program and version.</param>
        /// <param name="includeThreadId">Every line names the managed thread that wrote it.</param>
        public Log(string applicationName, string version, AbLogLevel minimumLevel, string filePath, int bufferSize,
            int maxFileSizeKb, int maxMessageLength, string name, bool writeHeader, bool includeThreadId)
        {
            _minimumLevel = minimumLevel;
            _filePath = filePath;
            _bufferSize = bufferSize;
            _maxMessageLength = maxMessageLength;
            _includeThreadId = includeThreadId;

            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            if (maxFileSizeKb >= 0 && File.Exists(filePath) && new FileInfo(filePath).Length > maxFileSizeKb * 1024L)
            {
                File.Copy(filePath, filePath + ".old", true);
                File.Delete(filePath);
            }

            if (writeHeader)
            {
                string title = string.Join(" ", new[] { name, applicationName, version }.Where(s => s != null));
                WriteLine($"==== {title} started {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)} ====");
            }
        }

        public void Debug(string message)
        {
            Write(AbLogLevel.Debug, message, null);
        }

        public void Info(string message)
        {
            Write(AbLogLevel.Info, message, null);
        }

        public void Info(string message, Exception exception)
        {
            Write(AbLogLevel.Info, message, exception);
        }

        public void Warn(string message)
        {
            Write(AbLogLevel.Warn, message, null);
        }

        public void Warn(string message, Exception exception)
        {
            Write(AbLogLevel.Warn, message, exception);
        }

        public void Error(string message)
        {
            Write(AbLogLevel.Error, message, null);
        }

        public void Error(Exception exception)
        {
            Write(AbLogLevel.Error, null, exception);
        }

        public void Error(string message, Exception exception)
        {
            Write(AbLogLevel.Error, message, exception);
        }

        public List<string> FetchBufferedLogItems()
        {
            lock (_lock)
            {
                return _buffer.ToList();
            }
        }

        private void Write(AbLogLevel level, string message, Exception exception)
        {
            if (level < _minimumLevel)
            {
                return;
            }

            if (message != null && _maxMessageLength >= 0 && message.Length > _maxMessageLength)
            {
                message = message.Substring(0, _maxMessageLength) + "...";
            }

            string text = exception == null
                ? message
                : message == null ? exception.ToString() : message + Environment.NewLine + exception;
            string thread = _includeThreadId ? $" [{Thread.CurrentThread.ManagedThreadId}]" : "";
            string line = $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)} [{level}]{thread} {text}";

            lock (_lock)
            {
                _buffer.Enqueue(line);
                while (_buffer.Count > _bufferSize)
                {
                    _buffer.Dequeue();
                }

                WriteLine(line);
            }
        }

        private void WriteLine(string line)
        {
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(_filePath, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // Another process holding the file must not break the caller; the line stays
                    // in the buffer.
                }
            }
        }
    }
}
