/*
 * Backs the hotkey settings view. On construction it builds one AlvaTecViewModel per hotkey the
 * manager reports, each seeded with the manager's current key gesture for that hotkey. It also
 * exposes a command that restores every row to its default. Restoring is left to each row, which
 * updates both the manager and its own shown gesture.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

using AbCommons.Commands;
using AbCommons.ViewModels;

using AlvaTec.Models;

namespace AlvaTec.ViewModel.ViewModels
{
    public class AlvaTecSettingsViewModel : BaseViewModel
    {
        #region Private Members

        private readonly AlvaTecManager _hotkeyManager;

        private readonly AlvaTecSettings _settings;

        #endregion

        #region Public Accessors

        public Collection<AlvaTecViewModel> HotkeyViewModels { get; set; }

        public ICommand RestoreDefaultsCommand { get; set; }

        #endregion

        #region Construction

        public AlvaTecSettingsViewModel(AlvaTecManager hotkeyManager, AlvaTecSettings settings)
        {
            _hotkeyManager = hotkeyManager;
            _settings = settings;

            // Commands are set up first; the rows are then built once from the hotkeys the manager
            // reports at this moment.
            InitCommands();
            InitHotkeyViewModels();
        }

        #endregion

        #region Private Methods

        // Init

        private void InitCommands()
        {
            RestoreDefaultsCommand = new RelayCommand(RestoreDefaults);
        }

        private void InitHotkeyViewModels()
        {
            var hotkeyViewModels = new List<AlvaTecViewModel>();

            foreach (AlvaTecEnumeration hotkey in _hotkeyManager.GetHotkeys())
            {

                // The manager's current gesture, not its default, so each row opens showing the
                // binding in effect now.
                KeyGesture keyGesture = _hotkeyManager.GetKeyGesture(hotkey);

                var viewModel = new AlvaTecViewModel(_hotkeyManager, hotkey, keyGesture);
                hotkeyViewModels.Add(viewModel);
            }

            // A plain Collection raises no change notifications, so rows added or removed later
            // would not reach the view; each row updates the view through its own KeyGesture
            // property instead.
            HotkeyViewModels = new Collection<AlvaTecViewModel>(hotkeyViewModels);
        }

        // Commands

        private void RestoreDefaults(object obj)
        {
            // Each row resets in turn, so the manager's ChangeHotkey runs once per hotkey, in
            // collection order.
            foreach (AlvaTecViewModel viewModel in HotkeyViewModels)
            {
                viewModel.RestoreDefaultBinding();
            }
        }

        #endregion
    }
}
