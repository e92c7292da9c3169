/*
 * Backs a hotkey settings page: it asks the manager for every hotkey and its current key gesture,
 * wraps each pair in an AlvaTecViewModel, and offers one command that resets them all to their
 * default bindings. The constructor stores the manager first, because InitHotkeyViewModels reads
 * it, and RestoreDefaults works over the list that method builds.
 */
#region Usings
using AbCommons.Commands;
using AbCommons.ViewModels;
using AlvaTec.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
#endregion

namespace AlvaTec.ViewModel.ViewModels
{
    /// <summary>
    /// Data object for AlvaTec settings page
    /// </summary>
    public class AlvaTecettingsViewModel : BaseViewModel
    {
        #region Constructor

        public AlvaTecettingsViewModel(AlvaTecManager hotkeyManager,
                                        AlvaTec.Models.AlvaTecSettings settings)
        {
            _hotkeyManager = hotkeyManager;
            _settings = settings;
            InitCommands();
            // This must run after _hotkeyManager is assigned, since the list is filled from its
            // hotkeys and gestures.
            InitHotkeyViewModels();
        }

        #endregion Constructor

        #region Parameters

        private readonly AlvaTecManager _hotkeyManager;

        private readonly AlvaTec.Models.AlvaTecSettings _settings;

        /// <summary>
        /// This list is filled once, at construction, and RestoreDefaults acts only on the entries
        /// held here.
        /// </summary>
        public Collection<AlvaTecViewModel> HotkeyViewModels { get; set; }

        #region Commands

        /// <summary>
        /// Command für reset buttom
        /// </summary>
        public ICommand RestoreDefaultsCommand { get; set; }

        #endregion Commands

        #endregion Parameters

        #region Functions

        /// <summary>
        /// Initialize commands
        /// </summary>
        private void InitCommands()
        {
            // RestoreDefaults takes a command parameter but never reads it.
            RestoreDefaultsCommand = new RelayCommand(RestoreDefaults);
        }

        /// <summary>
        /// Initialize hotkeys
        /// </summary>
        private void InitHotkeyViewModels()
        {
            List<AlvaTecViewModel> viewModelCollection = new List<AlvaTecViewModel>();

            // Entries keep the order GetHotkeys returns, and an empty result leaves an empty
            // collection.
            foreach (AlvaTecEnumeration item in _hotkeyManager.GetHotkeys())
            {
                KeyGesture gesture = _hotkeyManager.GetKeyGesture(item);
                viewModelCollection.Add(new AlvaTecViewModel(_hotkeyManager, item, gesture));
            }

            HotkeyViewModels = new Collection<AlvaTecViewModel>(viewModelCollection);
        }

        private void RestoreDefaults(object obj)
        {
            foreach (AlvaTecViewModel hotkey in HotkeyViewModels)
            {
                // Every entry in the list is reset, with none skipped.
                hotkey.RestoreDefaultBinding();
            }
        }

        #endregion Functions
    }
}
