// Stands in for the maker's library AbCommons: builds AppInformation from application settings.
using System.Configuration;
using AbCommons.Models;

namespace AbCommons.Factories
{
    public static class AppInformationFactory
    {
        /// <summary>
        /// Reads the default values of the settings AppName, AppTitle and AppYear. Features null
        /// gives an edition with every feature switched off.
        /// </summary>
        public static AppInformation Create(SettingsPropertyCollection properties, AppFeatures features)
        {
            return new AppInformation
            {
                AppName = (string)properties["AppName"].DefaultValue,
                Title = (string)properties["AppTitle"].DefaultValue,
                Year = (string)properties["AppYear"].DefaultValue,
                Features = features ?? new AppFeatures()
            };
        }
    }
}
