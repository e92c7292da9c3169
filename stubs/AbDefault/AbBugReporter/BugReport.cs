// Stands in for the maker's library AbBugReporter: what is known about an unhandled error.
using System;
using System.Collections.Generic;
using System.Text;
using AbCommons;
using AbCommons.Models;

namespace AbBugReporter
{
    /// <summary>
    /// Made by BugReporter.CreateBugReport.
    /// </summary>
    public class BugReport
    {
        internal AppInformation AppInformation { get; set; }

        internal Exception Exception { get; set; }

        internal List<string> LogItems { get; set; }

        internal string Email { get; set; }

        internal string UserId { get; set; }

        internal string LanguageName { get; set; }

        internal string Comment { get; set; }

        internal DateTime CreatedAt { get; set; }

        internal string ToText(bool includeLogItems, bool includeSystemInformation, bool includeUserInformation)
        {
            var text = new StringBuilder();
            text.AppendLine($"Bug report of {AppInformation.Title} {AppInformation.Year} ({AppInformation.Purpose}), version {AbCoreInfo.VersionFormatted}, {CreatedAt:yyyy-MM-dd HH:mm:ss}");
            if (includeSystemInformation)
            {
                text.AppendLine($"System: {Environment.OSVersion}, CLR {Environment.Version}, 64-bit process: {Environment.Is64BitProcess}");
            }

            if (includeUserInformation)
            {
                text.AppendLine($"User: {Email ?? "(not registered)"}, id {UserId ?? "(none)"}, language {LanguageName ?? "(unknown)"}");
            }

            if (Comment != null)
            {
                text.AppendLine("Comment: " + Comment);
            }

            text.AppendLine("Exception: " + Exception);
            if (includeLogItems && LogItems != null)
            {
                text.AppendLine("Last log lines:");
                foreach (string item in LogItems)
                {
                    text.AppendLine(item);
                }
            }

            return text.ToString();
        }
    }
}
