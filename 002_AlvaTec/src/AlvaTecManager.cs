namespace AlvaTec {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Input;
    using Models;
    using NHotkey;
    using NHotkey.Wpf;
    using Exception = System.Exception;

    /// <summary>
    ///     Class to manage user-defined hotkeys.
    /// </summary>
    public class AlvaTecManager {
        /// <summary>
        ///     Class to manage user-defined hotkeys.
        /// </summary>
        /// <param name="log">Logging interface</param>
        /// <param name="settings">Configuration which has already been loaded by the caller</param>
        public AlvaTecManager(AbLog.Commons.Interfaces.IAbLog log, AlvaTecSettings settings) {
            Log = log;
            Settings = settings;

            // Loaded settings may have no shortcut table. An empty one lets SetKeyGesture store
            // overrides, and lookups fall back to the defaults.
            if (Settings.Shortcuts == null) {
                Settings.Shortcuts = new Dictionary<string, Tuple<Key, ModifierKeys>>();
            }

            // Subscribes to a static NHotkey event, so the subscription is process-wide and keeps
            // this manager referenced. Each new manager adds another subscription.
            HotkeyManager.HotkeyAlreadyRegistered += OnHotkeyAlreadyRegistered;
        }

        /// <summary>
        ///     Handler for dialog status changes.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="visible">Dialog visibility.</param>
        public delegate void DialogStatusHandler(object sender, bool visible);

        /// <summary>
        ///     Dialog status changed event, e.g. when OK was clicked.
        /// </summary>
        public event DialogStatusHandler DialogStatusChanged;

        public AbLog.Commons.Interfaces.IAbLog Log { get; private set; }

        public AlvaTecSettings Settings { get; private set; }

        /// <summary>
        /// Maps window Guid to hotkey name to handler. The name is also the NHotkey registration
        /// name, so the same name in several windows shares one system-wide binding.
        /// </summary>
        private readonly Dictionary<Guid, Dictionary<string, EventHandler<HotkeyEventArgs>>> _hotkeyEventHandlerPairs = new Dictionary<Guid, Dictionary<string, EventHandler<HotkeyEventArgs>>>();
        /// <summary>
        /// Default gesture per hotkey, used when no user override is stored.
        /// </summary>
        private readonly Dictionary<AlvaTecEnumeration, KeyGesture> _hotkeyDefaults = new Dictionary<AlvaTecEnumeration, KeyGesture>();

        /// <summary>
        ///     Add hotkey with its associated default gesture.
        /// </summary>
        /// <param name="hotkeyEnumeration"></param>
        /// <param name="defaultKeyGesture"></param>
        public void InitHotkey(AlvaTecEnumeration hotkeyEnumeration, KeyGesture defaultKeyGesture) {
            // Add throws ArgumentException if a hotkey with the same type and Id is initialised
            // twice.
            _hotkeyDefaults.Add(hotkeyEnumeration, defaultKeyGesture);
        }

        /// <summary>
        ///     Get all hotkeys.
        /// </summary>
        /// <returns>List of AlvaTecEnumeration</returns>
        public List<AlvaTecEnumeration> GetHotkeys() {
            return _hotkeyDefaults.Keys.ToList();
        }

        private void OnHotkeyAlreadyRegistered(object sender, HotkeyAlreadyRegisteredEventArgs e) {
            Log?.Error("Hotkey already registered: " + e.Name);
        }

        /// <summary>
        ///     Add a hotkey to the dictionary for the specific window.
        /// </summary>
        /// <param name="windowGuid">Guid of the window</param>
        /// <param name="hotkey">Hotkey to add</param>
        /// <param name="handler">Handler to add</param>
        public void RegisterHotkeyEvent(Guid windowGuid, AlvaTecEnumeration hotkey, EventHandler<HotkeyEventArgs> handler) {
            RegisterHotkeyEvent(windowGuid, hotkey.Name, handler);
        }

        /// <summary>
        ///     Add a hotkey to the dictionary for the specific window.
        /// </summary>
        /// <param name="windowGuid">Guid of the window</param>
        /// <param name="bindingString">Hotkey to add</param>
        /// <param name="handler">Handler to add</param>
        public void RegisterHotkeyEvent(Guid windowGuid, string bindingString, EventHandler<HotkeyEventArgs> handler) {
            // A later handler for the same name replaces the earlier one in that window. The first
            // registration for a window creates its table.
            if (_hotkeyEventHandlerPairs.TryGetValue(windowGuid, out var hotkeys)) {
                hotkeys[bindingString] = handler;
            }
            else {
                hotkeys = new Dictionary<string, EventHandler<HotkeyEventArgs>> {
                    { bindingString, handler }
                };
            }
            
            _hotkeyEventHandlerPairs[windowGuid] = hotkeys;
        }

        /// <summary>
        ///     Remove the specific hotkey for a window.
        /// </summary>
        /// <param name="windowGuid">Guid of the window</param>
        /// <param name="hotkey">Hotkey to remove</param>
        public void UnregisterHotkeyEvent(Guid windowGuid, AlvaTecEnumeration hotkey) {
            UnregisterHotkeyEvent(windowGuid, hotkey.Name);
        }

        /// <summary>
        ///     Remove the specific hotkey for a window.
        /// </summary>
        /// <param name="windowGuid">Guid of the window</param>
        /// <param name="bindingString">Hotkey to remove</param>
        public void UnregisterHotkeyEvent(Guid windowGuid, string bindingString) {
            try {
                // Unknown windows and unknown names are ignored without error; only a null name
                // reaches the catch.
                if (_hotkeyEventHandlerPairs.TryGetValue(windowGuid, out var hotkeys)) {
                    if (hotkeys.ContainsKey(bindingString)) {
                        hotkeys.Remove(bindingString);
                    }
                }
            }
            catch (ArgumentNullException e) {
                Log?.Error("Error while unregister Hotkey event for " + bindingString, e);
            }
        }

        /// <summary>
        ///     Change the event handler of specific hotkey in the dictionary.
        /// </summary>
        /// <param name="windowGuid">Guid of the window</param>
        /// <param name="hotkey">Hotkey to change for</param>
        /// <param name="handler">New event handler</param>
        public void ChangeHotkeyEvent(Guid windowGuid, AlvaTecEnumeration hotkey, EventHandler<HotkeyEventArgs> handler) {
            ChangeHotkeyEvent(windowGuid, hotkey.Name, handler);
        }

        /// <summary>
        ///     Change the event handler of specific hotkey in the dictionary.
        /// </summary>
        /// <param name="windowGuid">Guid of the window</param>
        /// <param name="bindingString">Hotkey to change for</param>
        /// <param name="handler">New event handler</param>
        public void ChangeHotkeyEvent(Guid windowGuid, string bindingString, EventHandler<HotkeyEventArgs> handler) {
            UnregisterHotkeyEvent(windowGuid, bindingString);
            RegisterHotkeyEvent(windowGuid, bindingString, handler);
        }

        /// <summary>
        ///     Register hotkey using Windows APIs.
        /// </summary>
        /// <param name="windowGuid">Window to register key for.</param>
        /// <param name="hotkey">Hotkey which key combination is to be retrieved.</param>
        /// <param name="key">Key value.</param>
        /// <param name="modifierKeys">Modifier keys.</param>
        public void RegisterHotkey(Guid windowGuid, AlvaTecEnumeration hotkey, Key key, ModifierKeys modifierKeys) {
            try {
                // Every failure path throws an AlvaTecException that the catch below only logs,
                // so callers never see a failure from this method.
                if (_hotkeyEventHandlerPairs.TryGetValue(windowGuid, out var hotkeyDict)) {
                    if (hotkeyDict.TryGetValue(hotkey.Name, out var ev)) {
                        if (ev == null) {
                            throw new AlvaTecException("Hotkey event not registered.");
                        }

                        // NHotkey binds by name, so the last window to register a name wins. Its
                        // handler replaces the handler of any earlier window for that same name.
                        HotkeyManager.Current.AddOrReplace(hotkey.Name, key, modifierKeys, ev);
                        Log?.Debug($"Successfully registered Hotkey '{hotkey}' binding for {windowGuid}");
                    }
                    else {
                        throw new AlvaTecException("Hotkey event not registered.");
                    }
                }
                else {
                    throw new AlvaTecException($"No Hotkey events for window guid '{windowGuid}' registered.");
                }
            }
            catch (Exception e) {
                Log?.Error($"Error while register Hotkey binding for'{hotkey}'", e);
            }
        }

        /// <summary>
        ///     Check if hotkey can be registered.
        /// </summary>
        /// <param name="keyGesture">Key gesture to check.</param>
        /// <returns>True / False</returns>
        public bool CheckHotkeyRegistration(KeyGesture keyGesture) {
            try {
                // Availability is tested by registering under a throwaway name and removing it at
                // once. Any exception from that attempt is reported as false. No real hotkey may
                // use this name, or the Remove call would drop its binding.
                HotkeyManager.Current.AddOrReplace("Hotkey.Unknown", keyGesture.Key, keyGesture.Modifiers, null);
                HotkeyManager.Current.Remove("Hotkey.Unknown");
                return true;
            }
            catch (Exception e) {
                Log?.Error("Could not use " + keyGesture.GetDisplayStringForCulture(GetCultureInfo()) + " as hotkey", e);
                return false;
            }
        }

        /// <summary>
        ///     Unregister hotkey using Windows APIs.
        /// </summary>
        /// <param name="windowGuid">Window to register key for.</param>
        /// <param name="hotkey">Hotkey which key combination is to be retrieved.</param>
        public void UnregisterHotkey(Guid windowGuid, AlvaTecEnumeration hotkey) {
            try {
                // Only a window that holds the name gives it up.
                if (_hotkeyEventHandlerPairs.TryGetValue(windowGuid, out var hotkeyDict) && hotkeyDict.ContainsKey(hotkey.Name)) {
                    // Counts the entries for this name across all windows; two open windows
                    // holding it give 2.
                    var count = _hotkeyEventHandlerPairs.Values.Sum(x => x.Keys.Count(key => key.Equals(hotkey.Name)));
                    hotkeyDict.Remove(hotkey.Name);
                    // The system-wide binding is removed when this window was the only one holding
                    // the name; otherwise it passes to the handler of a window still holding it.
                    if (count == 1) {
                        HotkeyManager.Current.Remove(hotkey.Name);
                        Log?.Debug($"Successfully unregistered Hotkey '{hotkey}' binding for {windowGuid}");
                    }
                    else {
                        var gesture = GetKeyGesture(hotkey);
                        RegisterHotkey(_hotkeyEventHandlerPairs.First(x => x.Value.ContainsKey(hotkey.Name)).Key, hotkey, gesture.Key, gesture.Modifiers);
                    }
                }
            }
            catch (Exception e) {
                Log?.Error($"Error while unregister Hotkey '{hotkey}' binding for {windowGuid}", e);
            }
        }

        /// <summary>
        ///     Change the keys for the specific hotkey.
        ///     This will register the windows API, store the keys and trigger a refresh of all gestures.
        /// </summary>
        /// <param name="hotkey">Hotkey to change key gestures of.</param>
        /// <param name="key">New Key value.</param>
        /// <param name="modifierKeys">New ModifierKeys.</param>
        public void ChangeHotkey(AlvaTecEnumeration hotkey, Key key, ModifierKeys modifierKeys) {
            // The gesture is saved first, and windows are re-bound only if that succeeded. A
            // failed save leaves the old system bindings in place.
            if (SetKeyGesture(hotkey, key, modifierKeys)) {
                foreach (var guid in _hotkeyEventHandlerPairs.Keys) {
                    RegisterHotkey(guid, hotkey, key, modifierKeys);
                }
            }
        }

        /// <summary>
        ///     Get the configured KeyGesture for a Hotkey.
        /// </summary>
        /// <param name="hotkey">Hotkey to get.</param>
        /// <returns>KeyGesture</returns>
        public KeyGesture GetKeyGesture(AlvaTecEnumeration hotkey) {
            try {
                // A stored override wins. A missing entry, a null table or any exception falls
                // back to the default.
                if (Settings.Shortcuts != null) {
                    Settings.Shortcuts.TryGetValue(hotkey.Name, out var keyMod);
                    if (keyMod != null) {
                        return new KeyGesture(keyMod.Item1, keyMod.Item2);
                    }
                }
                else {
                    Log?.Info($"No KeyGesture for hotkey '{hotkey}' stored");
                }
            }
            catch {
                // ignored
            }

            return RetrieveDefaultKeyGesture(hotkey);
        }

        /// <summary>
        ///     Set a KeyGesture for a Hotkey and save.
        /// </summary>
        /// <param name="hotkey">Hotkey to set for.</param>
        /// <param name="key">Key to set.</param>
        /// <param name="modifierKeys">ModifierKeys to set.</param>
        /// <returns>true / false</returns>
        public bool SetKeyGesture(AlvaTecEnumeration hotkey, Key key, ModifierKeys modifierKeys) {
            try {
                if (Settings.Shortcuts != null) {
                    // Keyed by hotkey Name, the same string GetKeyGesture looks up; any earlier
                    // override is overwritten.
                    Settings.Shortcuts[hotkey.Name] = new Tuple<Key, ModifierKeys>(key, modifierKeys);
                    Settings.Save();
                    return true;
                }
                Log?.Error($"Error while setting KeyGesture for hotkey '{hotkey}' (#1)");
                return false;
            }
            catch {
                Log?.Error($"Error while setting KeyGesture for hotkey '{hotkey}' (#2)");
                return false;
            }
        }

        /// <summary>
        ///     Get the default KeyGesture for this Hotkey.
        /// </summary>
        /// <param name="hotkey">Hotkey to get.</param>
        /// <returns>KeyGesture</returns>
        public KeyGesture RetrieveDefaultKeyGesture(AlvaTecEnumeration hotkey) {
            // Throws KeyNotFoundException for a hotkey never passed to InitHotkey.
            return _hotkeyDefaults[hotkey];
        }

        /// <summary>
        ///     Invoke the <c>DialogStatusChanged</c> event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="visible">Dialog visibility.</param>
        public void InvokeDialogStatusChangedEvent(object sender, bool visible) {
            DialogStatusChanged?.Invoke(sender, visible);
        }

        /// <summary>
        ///     Get the culture info.
        /// </summary>
        /// <returns>CultureInfo</returns>
        public CultureInfo GetCultureInfo() {
            // Used here to format gestures in log and error messages.
            try {
                return new CultureInfo("en-GB");
            }
            catch (Exception e) {
                Log?.Info("Could not get culture", e);
                return new CultureInfo(string.Empty);
            }
        }
    }
}
