// Stands in for the maker's library AbCommons: name, title and edition of the running program.
namespace AbCommons.Models
{
    /// <summary>
    /// Built by AppInformationFactory from the program's application settings.
    /// </summary>
    public class AppInformation
    {
        /// <summary>
        /// Names the program's folder under local application data.
        /// </summary>
        public string AppName { get; internal set; }

        public string Title { get; internal set; }

        public string Year { get; internal set; }

        public Purpose Purpose { get; set; }

        public AppFeatures Features { get; internal set; }
    }
}
