// Stands in for the maker's library AbCommons: where the program and its data live.
using System;
using System.IO;
using AbCommons.Models;

namespace AbCommons.Helper
{
    public static class ApplicationPathHelper
    {
        /// <summary>
        /// The folder of the program's executable.
        /// </summary>
        public static string GetApplicationPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// %LOCALAPPDATA%\&lt;app name&gt;, created when missing.
        /// </summary>
        public static string GetApplicationLocalAppDataPath(AppInformation appInformation)
        {
            string path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appInformation.AppName);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// settings.json in the program's local data folder; the file itself may not exist yet.
        /// </summary>
        public static string GetApplicationJsonSettingsPath(AppInformation appInformation)
        {
            return Path.Combine(GetApplicationLocalAppDataPath(appInformation), "settings.json");
        }
    }
}
