/*
 * Dialog that captures a new hotkey from the keyboard. While listening mode is on, each key press
 * held with Ctrl, Shift or Alt becomes a KeyGesture and is test-registered through
 * AlvaTecManager.CheckHotkeyRegistration. When the test passes, the gesture is stored in
 * KeyGesture and listening ends. A taken or invalid combination sets ShowShortcutError and
 * listening goes on, and ActivateListeningCommand turns listening back on after a capture. The
 * properties raise PropertyChanged so the markup can follow them, and the save button closes the
 * dialog with a true result.
 */
namespace AlvaTec.View.Dialogs {
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Input;
    using AbLog.Commons.Interfaces;
    using ViewModel.ViewModels;
    using Key = System.Windows.Input.Key;

    /// <summary>
    ///     Interaction logic for AlvaTecDialog.xaml
    /// </summary>
    public partial class AlvaTecDialog : INotifyPropertyChanged {
        private readonly IAbLog _log;
        private readonly AlvaTecManager _hotkeyManager;
        private bool _showShortcutError;
        private KeyGesture _keyGesture;

        /// <summary>
        ///     Hotkey viewmodel.
        /// </summary>
        public AlvaTecViewModel HotkeyViewModel { get; private set; }

        /// <summary>
        ///     Listening mode status.
        /// </summary>
        public bool ListeningModeActive {
            get => _listeningModeActive;
            set {
                _listeningModeActive = value;
                InvokePropertyChanged();
            }
        }

        /// <summary>
        ///     Error status.
        /// </summary>
        public bool ShowShortcutError {
            get => _showShortcutError;
            set {
                _showShortcutError = value;
                InvokePropertyChanged();
            }
        }

        /// <summary>
        ///     KeyGesture of hotkey.
        /// </summary>
        public KeyGesture KeyGesture {
            get => _keyGesture;
            set {
                _keyGesture = value;
                InvokePropertyChanged();
            }
        }

        /// <summary>
        ///     Command callback for activating Listening mode.
        /// </summary>
        public ICommand ActivateListeningCommand { get; set; }

        /// <summary>
        /// Starts true, so the dialog listens for a gesture as soon as it opens, without the
        /// command being run first.
        /// </summary>
        private bool _listeningModeActive = true;

        public AlvaTecDialog(IAbLog log, AlvaTecManager hotkeyManager, AlvaTecViewModel hotkeyViewModel) {
            _log = log;
            _hotkeyManager = hotkeyManager;
            HotkeyViewModel = hotkeyViewModel;
            ActivateListeningCommand = new AbCommons.Commands.RelayCommand(ActivateListening);
            InitializeComponent();
            // While listening, every key that reaches the handler is marked handled, including the
            // modifier and unmodified keys it ignores.
            KeyDown += ShortcutDialog_KeyDown;
        }

        private void ActivateListening(object obj) {
            ListeningModeActive = true;
        }

        private void ShortcutDialog_KeyDown(object sender, KeyEventArgs e) {
            if (!ListeningModeActive) {
                return;
            }

            e.Handled = true;

            // With Alt held, WPF reports Key.System and puts the real key in SystemKey; for
            // example, Alt+F arrives as Key.System with SystemKey F, and F is the key used.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;

            // A modifier pressed alone is not a gesture yet; the handler waits for the next
            // non-modifier key pressed while the modifier is held.
            if (key == Key.LeftShift || key == Key.RightShift ||
                key == Key.LeftCtrl || key == Key.RightCtrl ||
                key == Key.LeftAlt || key == Key.RightAlt ||
                key == Key.LWin || key == Key.RWin) {
                _log?.Debug("Ignore modifier key: " + key);
                return;
            }

            // The Windows key is not collected, so Win plus a key counts as unmodified and is
            // dropped by the check below.
            var modifiers = GetModifierKeys(ModifierKeys.None);

            if (modifiers == ModifierKeys.None) {
                /*
                 * don't process unmodified key
                 */
                return;
            }

            // Clears the error left by an earlier attempt before the new combination is tried.
            ShowShortcutError = false;
            KeyGesture gesture;
            try {
                gesture = new KeyGesture(key, modifiers);
            }
            catch (NotSupportedException) {
                // WPF takes no gesture of Shift alone with a letter or digit; it is refused like a
                // taken one, and listening goes on.
                ShowShortcutError = true;
                return;
            }

            // For example, a free Ctrl+Alt+K is stored and ends listening, while a combination the
            // check refuses shows the error and keeps listening.
            if (_hotkeyManager.CheckHotkeyRegistration(gesture)) {
                KeyGesture = gesture;
                ListeningModeActive = false;
                return;
            }

            ShowShortcutError = true;
        }

        /// <summary>
        /// Reads the live keyboard state and ORs in each of Control, Shift and Alt that is down;
        /// for example, Ctrl and Shift held with None passed in gives Control | Shift.
        /// </summary>
        private static ModifierKeys GetModifierKeys(ModifierKeys modifierKey) {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) {
                modifierKey |= ModifierKeys.Control;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) {
                modifierKey |= ModifierKeys.Shift;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) {
                modifierKey |= ModifierKeys.Alt;
            }

            return modifierKey;
        }

        private void SaveButtonClicked(object sender, RoutedEventArgs e) {
            // On a window shown with ShowDialog, setting DialogResult closes it and returns true
            // to the caller, which then reads the chosen gesture from KeyGesture.
            DialogResult = true;
        }

        /// <summary>
        ///     Event for properties changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Invoke the <c>PropertyChanged</c> event.
        /// </summary>
        /// <param name="propertyName">Caller's name.</param>
        protected void InvokePropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
