// Stands in for the maker's library AbDefault: the base of a program's settings view model.
using System.Collections.Generic;
using System.IO;
using AbCommons.Interfaces;
using AbCommons.Models;
using AbCommons.ViewModels;
using AbLanguage;
using AbLog.Commons.Interfaces;

namespace AbDefault.ViewModel.ViewModels.Settings
{
    public abstract class SettingsViewModelBase : BaseViewModel
    {
        private readonly ISettings _settings;
        private readonly IAbLog _log;

        /// <summary>
        /// The application information, language and user email are taken for the maker's
        /// account and language pages, which are not part of this build.
        /// </summary>
        /// <param name="additionalLogFiles">The first content of AdditionalLogFiles; null for none.</param>
        protected SettingsViewModelBase(AppInformation appInformation, ISettings settings, IAbLog log,
            LanguageManager language, string userEmail, IEnumerable<string> additionalLogFiles)
        {
            _settings = settings;
            _log = log;
            AdditionalLogFiles = additionalLogFiles == null ? new List<string>() : new List<string>(additionalLogFiles);
        }

        /// <summary>
        /// Log files besides the program's own, listed on the Support page.
        /// </summary>
        public List<string> AdditionalLogFiles { get; }

        /// <summary>
        /// A settings file that cannot be written is logged; the values stay in memory.
        /// </summary>
        protected void SaveSettings()
        {
            try
            {
                _settings.Save();
            }
            catch (IOException e)
            {
                _log?.Error("Could not save the settings", e);
            }
        }
    }
}
