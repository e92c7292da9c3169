// Stands in for the maker's library AbBugReporter. Sending reports is a service that is not part
// of this build: a report is written into the log and the user is told that an error occurred.
// Nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using AbCommons.Models;
using AbLog.Commons.Interfaces;

namespace AbBugReporter
{
    public static class BugReporter
    {
        /// <param name="logItems">Recent log lines, may be null.</param>
        /// <param name="comment">A note to add to the report; null for none.</param>
        public static BugReport CreateBugReport(AppInformation appInformation, Exception exception, List<string> logItems,
            string email, string userId, string languageName, string comment)
        {
            return new BugReport
            {
                AppInformation = appInformation,
                Exception = exception,
                LogItems = logItems,
                Email = email,
                UserId = userId,
                LanguageName = languageName,
                Comment = comment,
                CreatedAt = DateTime.Now
            };
        }

        /// <summary>
        /// Writes the report into the log (when there is one), then shows a message box and
        /// returns once it is closed.
        /// </summary>
        /// <param name="includeLogItems">The written report repeats the report's log lines.</param>
        /// <param name="includeSystemInformation">The written report names OS and runtime.</param>
        /// <param name="includeUserInformation">The written report names user and language.</param>
        /// <param name="showDetails">The message box also shows the error message.</param>
        /// <param name="shutdownAfterwards">The application is shut down after the message box.</param>
        /// <param name="owner">Owner of the message box; null for none.</param>
        public static Task ShowBugReporterPopup(BugReport bugReport, IAbLog log, bool includeLogItems,
            bool includeSystemInformation, bool includeUserInformation, bool showDetails, bool shutdownAfterwards,
            Window owner)
        {
            log?.Error(bugReport.ToText(includeLogItems, includeSystemInformation, includeUserInformation));

            string message = log == null
                ? "An unexpected error occurred."
                : "An unexpected error occurred. It has been written to the log file.";
            if (showDetails)
            {
                message += Environment.NewLine + Environment.NewLine + bugReport.Exception.Message;
            }

            string title = bugReport.AppInformation.Title + " - Error";
            if (owner == null)
            {
                MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                MessageBox.Show(owner, message, title, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            if (shutdownAfterwards)
            {
                // Shutdown must run on the UI thread; the error may have come from another one.
                Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown(1));
            }

            return Task.CompletedTask;
        }
    }
}
