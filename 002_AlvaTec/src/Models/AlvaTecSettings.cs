/*
 * Settings holding a map from hotkey name to key and modifiers; AlvaTecManager fills it when it is
 * null and saves it in SetKeyGesture.
 */
namespace AlvaTec.Models {
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;

    /// <summary>
    ///     Settings for Hotkeys.
    /// </summary>
    public class AlvaTecSettings : AbCommons.Models.BaseSettings {
        public Dictionary<string, Tuple<Key, ModifierKeys>> Shortcuts { get; set; }

        public AlvaTecSettings(string path) : base(path) {
        }

        public AlvaTecSettings() {
        }
    }
}
