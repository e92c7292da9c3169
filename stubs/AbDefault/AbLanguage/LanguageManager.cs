// Stands in for the maker's library AbLanguage: the program's texts by key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using AbLanguage.Model;

namespace AbLanguage
{
    /// <summary>
    /// The program ships English only: its texts are the string resources of the application.
    /// They are copied once, on the UI thread, so GetTranslation can be called from any thread.
    /// </summary>
    public class LanguageManager
    {
        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

        /// <summary>
        /// Copies every string value of the dictionary and of its merged dictionaries, at any
        /// depth.
        /// </summary>
        public LanguageManager(ResourceDictionary resources)
        {
            Collect(resources);
        }

#pragma warning disable CS0067 // Never raised: there is only one language to choose.
        public event Action<LanguageMeta> LanguageChanged;
#pragma warning restore CS0067

        public LanguageMeta SelectedLanguage { get; } = new LanguageMeta("English");

        /// <summary>
        /// The text for the key, or the key itself when there is none.
        /// </summary>
        public string GetTranslation(string key)
        {
            return _texts.TryGetValue(key, out string text) ? text : key;
        }

        /// <summary>
        /// The program's keys already begin with their section ("Schirmvideo.Error"), so the
        /// section adds nothing to the lookup.
        /// </summary>
        public string GetTranslation(string section, string key)
        {
            return GetTranslation(key);
        }

        private void Collect(ResourceDictionary resources)
        {
            // Same precedence as WPF's lookup: later merged dictionaries win over earlier ones,
            // the dictionary's own entries over all merged ones.
            foreach (ResourceDictionary merged in resources.MergedDictionaries)
            {
                Collect(merged);
            }

            foreach (DictionaryEntry entry in resources)
            {
                if (entry.Key is string key && entry.Value is string text)
                {
                    _texts[key] = text;
                }
            }
        }
    }
}
