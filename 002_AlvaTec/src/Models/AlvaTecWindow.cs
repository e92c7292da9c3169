namespace AlvaTec.Models {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using NHotkey;

    /// <summary>
    ///     Abstract class for external Hotkey Windows.
    /// </summary>
    public abstract class AlvaTecWindow : Window {
        /// <summary>
        /// Every hotkey maps to the same HandleEvent, which picks the action by the reported name
        /// at run time.
        /// </summary>
        private readonly Dictionary<AlvaTecEnumeration, EventHandler<HotkeyEventArgs>> _events = new Dictionary<AlvaTecEnumeration, EventHandler<HotkeyEventArgs>>();
        private readonly Dictionary<AlvaTecEnumeration, Action> _actionDict = new Dictionary<AlvaTecEnumeration, Action>();
        private bool _hotkeyInitialized;
        private readonly AlvaTecManager _hotkeyManager;

        protected AlvaTecWindow(AlvaTecManager hotkeyManager) {
            _hotkeyManager = hotkeyManager;
            // A fresh Guid per instance keeps each window's handler table separate in the manager.
            HotkeyGuid = Guid.NewGuid();
            // InitHotkeys runs inside the base constructor, before the derived constructor body.
            // Fields assigned in that body are not yet set when it calls AddHotkeyEvent.
            InitHotkeys();
            RegisterHotkeys();
        }

        /// <summary>
        ///     Initialize the hotkeys with their corresponding event handler, using <c>AddHotkeyEvent</c>.
        /// </summary>
        protected abstract void InitHotkeys();

        /// <summary>
        ///     Guid of this window.
        /// </summary>
        public Guid HotkeyGuid { get; private set; }

        /// <summary>
        ///     Register all defined hotkeys into the main at startup.
        /// </summary>
        public void RegisterHotkeys() {
            // Repeated calls do nothing until UnregisterHotkeys resets the flag.
            if (_hotkeyInitialized) {
                _hotkeyManager.Log?.Debug("RegisterHotkeys cancelled for Window " + HotkeyGuid);
                return;
            }

            _hotkeyManager.Log?.Debug("RegisterHotkeys for Window " + HotkeyGuid);

            foreach (var pair in _events) {
                _hotkeyManager.RegisterHotkeyEvent(HotkeyGuid, pair.Key, pair.Value);
                // The gesture comes from saved settings, otherwise from the default given to
                // InitHotkey.
                var gesture = _hotkeyManager.GetKeyGesture(pair.Key);
                _hotkeyManager.Log?.Debug("Registering hotkey " + pair.Key + " with gesture " + gesture.GetDisplayStringForCulture(_hotkeyManager.GetCultureInfo()));
                _hotkeyManager.RegisterHotkey(HotkeyGuid, pair.Key, gesture.Key, gesture.Modifiers);
                _hotkeyManager.Log?.Debug("Successfully registered hotkey " + pair.Key + " with gesture " + gesture.GetDisplayStringForCulture(_hotkeyManager.GetCultureInfo()));
            }

            _hotkeyInitialized = true;
        }

        /// <summary>
        ///     Unregister all defined hotkeys when the window closes
        /// </summary>
        public void UnregisterHotkeys() {
            if (_hotkeyInitialized) {
                _hotkeyManager.Log?.Debug("UnregisterHotkeys for Window " + HotkeyGuid);

                foreach (var pair in _events) {
                    _hotkeyManager.UnregisterHotkey(HotkeyGuid, pair.Key);
                }

                _hotkeyInitialized = false;
            }
            else {
                _hotkeyManager.Log?.Debug("UnregisterHotkeys cancelled for Window " + HotkeyGuid);
            }
        }

        /// <summary>
        /// Runs after the Closing handlers, so a close that one of them cancels keeps the hotkeys.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);
            if (e.Cancel) {
                return;
            }

            _hotkeyManager.Log?.Debug("HotkeyWindow closing " + HotkeyGuid);
            UnregisterHotkeys();
        }

        /// <summary>
        ///     Add an event handler for a specific hotkey.
        /// </summary>
        /// <param name="hotkey">Hotkey to add</param>
        /// <param name="action">Callback to the registered hotkey</param>
        public void AddHotkeyEvent(AlvaTecEnumeration hotkey, Action action) {
            // Add throws ArgumentException if the same hotkey is added twice for this window.
            _actionDict.Add(hotkey, action);
            _events.Add(hotkey, HandleEvent);
        }

        private void HandleEvent(object sender, HotkeyEventArgs e) {
            AlvaTecEnumeration hotkey = null;
            try {
                // Matching is done by Name because NHotkey reports only the name it was registered
                // under.
                hotkey = _actionDict.Keys.FirstOrDefault(x => x.Name.Equals(e.Name));
                // If no name matches, hotkey is null and TryGetValue throws ArgumentNullException,
                // which the catch logs; one thrown by the action itself goes on to the caller.
                if (_actionDict.TryGetValue(hotkey, out var action)) {
                    action.Invoke();
                }
            }
            catch (ArgumentNullException ex) when (hotkey == null) {
                _hotkeyManager.Log?.Error("Could not find handlers for " + e.Name, ex);
            }
        }
    }
}
