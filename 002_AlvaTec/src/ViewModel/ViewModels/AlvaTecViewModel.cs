/*
 * Represents one hotkey row: the hotkey, its current key gesture, and a command that opens a
 * capture dialog to rebind it. A new gesture goes to the manager through ChangeHotkey and to
 * listeners through KeyGestureUpdated. While the dialog is open the manager is told a dialog is
 * active, and it is told again with false after the dialog closes.
 */
using System.Windows.Input;

using AbCommons.Commands;
using AbCommons.ViewModels;

using AlvaTec.Models;
using AlvaTec.View.Dialogs;

namespace AlvaTec.ViewModel.ViewModels
{
    public class AlvaTecViewModel : BaseViewModel
    {
        #region Private Members

        private readonly AlvaTecManager _hotkeyManager;

        private KeyGesture _keyGesture;

        #endregion

        #region Public Accessors

        public delegate void KeyGestureHandler(object sender, KeyGesture value);
        
        public event KeyGestureHandler KeyGestureUpdated;

        public ICommand UpdateBindingCommand { get; private set; }

        public AlvaTecEnumeration Hotkey { get; private set; }

        public KeyGesture KeyGesture
        {
            get => _keyGesture;
            set
            {
                SetProperty(ref _keyGesture, value);
                // Raised on every set, even when the gesture is unchanged, including the set made
                // in the constructor before anyone can subscribe.
                KeyGestureUpdated?.Invoke(this, value);
            }
        }

        #endregion

        #region Construction

        public AlvaTecViewModel(AlvaTecManager hotkeyManager, AlvaTecEnumeration hotkey, KeyGesture keyGesture)
        {
            _hotkeyManager = hotkeyManager;
            Hotkey = hotkey;
            KeyGesture = keyGesture;

            UpdateBindingCommand = new RelayCommand(UpdateBinding);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The manager is switched to the default before the property is set, so KeyGestureUpdated
        /// subscribers see a manager already using the default.
        /// </summary>
        public void RestoreDefaultBinding()
        {
            // Retrieve default key gesture
            KeyGesture keyGesture = _hotkeyManager.RetrieveDefaultKeyGesture(Hotkey);

            // Change hotkey to new key gesture
            _hotkeyManager.ChangeHotkey(Hotkey, keyGesture.Key, keyGesture.Modifiers);

            // Update ui
            KeyGesture = keyGesture;
        }
        
        #endregion

        #region Private Methods

        #region Commands

        private void UpdateBinding(object obj)
        {
            // Invoke dialog status changed event
            _hotkeyManager.InvokeDialogStatusChangedEvent(this, true);

            AlvaTecDialog dialog = new AlvaTecDialog(_hotkeyManager.Log, _hotkeyManager, this)
                {Owner = System.Windows.Application.Current.MainWindow};
            // ShowDialog blocks until the dialog closes; a null or false result means it was
            // cancelled.
            bool? result = dialog.ShowDialog();

            // A change needs an accepted dialog and a gesture that differs in key or modifiers;
            // e.g. capturing Ctrl+S again while Ctrl+S is bound leaves the manager untouched.
            if (result == true && dialog.KeyGesture != null)
                if (KeyGesture.Key != dialog.KeyGesture.Key || KeyGesture.Modifiers != dialog.KeyGesture.Modifiers)
                {
                    KeyGesture = dialog.KeyGesture;
                    // Reads back the property just set, so the manager receives the gesture the
                    // dialog returned.
                    _hotkeyManager.ChangeHotkey(Hotkey, KeyGesture.Key, KeyGesture.Modifiers);
                    InvokePropertyChanged(nameof(KeyGesture));
            }

            // Invoke dialog status changed event
            _hotkeyManager.InvokeDialogStatusChangedEvent(this, false);
        }

        #endregion

        #endregion
    }
}
