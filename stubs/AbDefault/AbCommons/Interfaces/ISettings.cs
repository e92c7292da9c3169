// Stands in for the maker's library AbCommons: the settings contract the application base uses.
namespace AbCommons.Interfaces
{
    public interface ISettings
    {
        /// <summary>
        /// Last left edge of the main window; null until the window has been closed once.
        /// </summary>
        double? MainWindowLeft { get; set; }

        double? MainWindowTop { get; set; }

        void Save();
    }
}
