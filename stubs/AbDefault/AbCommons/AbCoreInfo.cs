// Stands in for the maker's library AbCommons: facts about the running program.
using System.Reflection;

namespace AbCommons
{
    public static class AbCoreInfo
    {
        /// <summary>
        /// The version of the program (the entry assembly), e.g. "1.0.0.0".
        /// </summary>
        public static string VersionFormatted => Assembly.GetEntryAssembly()?.GetName().Version.ToString();
    }
}
