/*
 * Binds the settings screen to App.Settings: most properties read and write straight through to
 * it, raise change notification and persist at once through SaveSettings. Folder properties fall
 * back to defaults under the user's Videos folder and create missing folders when read. Audio and
 * video device choices are kept in step both ways: selection events from the device managers
 * update the saved names, and changes to the device lists re-apply the saved names to the device
 * models. MenuSelection turns each pair of directional values into four visibility flags. The
 * constructor wires the commands, then the audio and video devices, then the extra log file list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.Helper;
using AbDefault;
using AbDefault.ViewModel.ViewModels.Settings;
using AbRegistration;
using Ookii.Dialogs.Wpf;
using Schirmvideo.Model;
using Schirmvideo.Properties;

namespace Schirmvideo.ViewModel.ViewModels
{
    public class SettingsViewModel : SettingsViewModelBase
    {
        private MenuSelection _menuSelection = MenuSelection.LeftFromBToA;
        private readonly MainViewModel _mainViewModel;

        /// <summary>
        /// Lets outside callers persist the current settings through the base SaveSettings without
        /// changing any property.
        /// </summary>
        public void SaveSettingsNow()
        {
            SaveSettings();
        }

        /// <summary>
        /// Field initializers do not run the MenuSelection setter, so at start only item A is
        /// flagged visible until MenuSelection is assigned.
        /// </summary>
        private bool _showMenuItemA = true;
        private bool _showMenuItemB;
        private bool _showMenuItemC;
        private bool _showMenuItemD;

        /// <summary>
        /// The base receives application info, the settings object, the log, the language and the
        /// registered user's email, with null as the last argument.
        /// </summary>
        public SettingsViewModel(MainViewModel mainViewModel) : base(AbstractApplication.AppInformation,
            App.Settings, AbstractApplication.Log, AbstractApplication.Language, AbRegistrationFacade.GetUserEmail(), null)
        {
            _mainViewModel = mainViewModel;
            SelectOutputFolderCommand = new RelayCommand(SelectOutputFolder);
            SelectTempFolderCommand = new RelayCommand(SelectTempFolder);
            OpenExplorerCommand = new RelayCommand(OpenExplorer, CanOpenExplorer);
            // Each init subscribes to its device manager's events first and then syncs the current
            // device list once, so later changes are picked up as well.
            InitAudioDevices();
            InitVideoDevices();

            SetAdditionalLogfiles();
        }

        private void SetAdditionalLogfiles()
        {
            // Clearing first keeps the list free of duplicate paths if this runs again.
            AdditionalLogFiles.Clear();
            // Conversion logs are gathered from a fixed folder under local app data;
            // the folder is created first so GetFiles never fails on a missing path.
            var conversionPath = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(AbstractApplication.AppInformation), StringConstants.EncodingProcessLogDirectoryName);
            if (!Directory.Exists(conversionPath))
            {
                Directory.CreateDirectory(conversionPath);
            }
            // Only files ending in .log directly in that folder are added; subfolders are not
            // searched.
            AdditionalLogFiles.AddRange(Directory.GetFiles(conversionPath, "*.log"));
        }

        public ICommand SelectOutputFolderCommand { get; set; }
        public ICommand SelectTempFolderCommand { get; set; }

        public ICommand OpenExplorerCommand { get; set; }

        public string TempFolder
        {
            // Reading has side effects: a null setting triggers GetDefaultTempFolder, which stores
            // and saves a default, and a set path is created on disk if it is missing.
            get
            {
                var tempFolder = App.Settings.TempFolder;
                if (tempFolder == null)
                {
                    return GetDefaultTempFolder();
                }

                // A failure to create the folder is only logged; the configured path is still
                // returned even though it may not exist.
                try
                {
                    if (!Directory.Exists(tempFolder))
                    {
                        Directory.CreateDirectory(tempFolder);
                    }
                }
                catch (Exception e)
                {
                    AbstractApplication.Log?.Error("Could not create temp folder", e);
                }
                return tempFolder;
            }
            // No validation: any string, including null, is stored and saved right away, and a
            // later read of null falls back to the default again.
            set
            {
                App.Settings.TempFolder = value;
                InvokePropertyChanged(nameof(TempFolder));
                SaveSettings();
            }
        }

        public string OutputFolder
        {
            // Works like TempFolder: a null setting yields the default output folder, a set path
            // is created if missing, and creation errors are logged, not thrown.
            get
            {
                var outputFolder = App.Settings.OutputFolder;
                if (outputFolder == null)
                {
                    return GetDefaultOutputFolder();
                }

                try
                {
                    if (!Directory.Exists(outputFolder))
                    {
                        Directory.CreateDirectory(outputFolder);
                    }
                }
                catch (Exception e)
                {
                    AbstractApplication.Log?.Error("Could not create output folder", e);
                }
                return outputFolder;
            }
            set
            {
                App.Settings.OutputFolder = value;
                InvokePropertyChanged(nameof(OutputFolder));
                SaveSettings();
            }
        }

        public bool IsShowWidgetSelected
        {
            get => App.Settings.IsShowWidgetSelected;
            set
            {
                App.Settings.IsShowWidgetSelected = value;
                InvokePropertyChanged(nameof(IsShowWidgetSelected));
                SaveSettings();
            }
        }

        /// <summary>
        /// Inverse view of IsShowWidgetSelected; its setter goes through that property, so the
        /// value is saved and both properties are notified.
        /// </summary>
        public bool DoNotShowWidget
        {
            get => !App.Settings.IsShowWidgetSelected;
            set
            {
                IsShowWidgetSelected = !value;
                InvokePropertyChanged(nameof(DoNotShowWidget));
            }
        }

        public int AudioBitrate
        {
            get => App.Settings.AudioBitrate;
            set
            {
                App.Settings.AudioBitrate = value;
                InvokePropertyChanged(nameof(AudioBitrate));
                SaveSettings();
            }
        }

        public int RecordingFrameRate
        {
            get => App.Settings.RecordingFrameRate;
            set
            {
                App.Settings.RecordingFrameRate = value;
                InvokePropertyChanged(nameof(RecordingFrameRate));
                SaveSettings();
            }
        }

        /// <summary>
        /// Created once per instance; the list includes 0 along with the usual rates.
        /// </summary>
        public ObservableCollection<int> AvailableRecordingFrameRates { get; } = new ObservableCollection<int> { 0, 15, 24, 30, 45, 60 };

        public int SelectedCountdownDuration
        {
            get => App.Settings.CountdownDuration;
            set
            {
                App.Settings.CountdownDuration = value;
                InvokePropertyChanged(nameof(SelectedCountdownDuration));
                SaveSettings();
            }
        }

        public CursorTypeEnum SelectedCursorType
        {
            get => App.Settings.SelectedCursorType;
            set
            {
                App.Settings.SelectedCursorType = value;
                InvokePropertyChanged(nameof(SelectedCursorType));
                SaveSettings();
            }
        }

        public bool ShowMouseClickVisualization
        {
            get => App.Settings.ShowMouseClickVisualization;
            set
            {
                App.Settings.ShowMouseClickVisualization = value;
                InvokePropertyChanged(nameof(ShowMouseClickVisualization));
                SaveSettings();
            }
        }

        /// <summary>
        /// SetProperty stores the value first, then the switch sets the flags, so bindings see the
        /// new selection before the item flags change.
        /// </summary>
        public MenuSelection MenuSelection
        {
            get => _menuSelection;
            set
            {
                SetProperty(ref _menuSelection, value);
                // Each Right/Left pair with the same two letters shows the items from the first
                // letter to the second, e.g. RightFromBToD or LeftFromDToB shows B, C and D and
                // hides A; a value matching no case leaves the flags as they were.
                switch (value)
                {
                    case MenuSelection.RightFromAToB:
                    case MenuSelection.LeftFromBToA:
                        ShowMenuItemA = true;
                        ShowMenuItemB = true;
                        ShowMenuItemC = false;
                        ShowMenuItemD = false;
                        break;
                    case MenuSelection.RightFromAToC:
                    case MenuSelection.LeftFromCToA:
                        ShowMenuItemA = true;
                        ShowMenuItemB = true;
                        ShowMenuItemC = true;
                        ShowMenuItemD = false;
                        break;
                    case MenuSelection.RightFromAToD:
                    case MenuSelection.LeftFromDToA:
                        ShowMenuItemA = true;
                        ShowMenuItemB = true;
                        ShowMenuItemC = true;
                        ShowMenuItemD = true;
                        break;
                    case MenuSelection.RightFromBToC:
                    case MenuSelection.LeftFromCToB:
                        ShowMenuItemA = false;
                        ShowMenuItemB = true;
                        ShowMenuItemC = true;
                        ShowMenuItemD = false;
                        break;
                    case MenuSelection.RightFromBToD:
                    case MenuSelection.LeftFromDToB:
                        ShowMenuItemA = false;
                        ShowMenuItemB = true;
                        ShowMenuItemC = true;
                        ShowMenuItemD = true;
                        break;
                    case MenuSelection.RightFromCToD:
                    case MenuSelection.LeftFromDToC:
                        ShowMenuItemA = false;
                        ShowMenuItemB = false;
                        ShowMenuItemC = true;
                        ShowMenuItemD = true;
                        break;
                }
            }
        }

        public bool ShowMenuItemA
        {
            get => _showMenuItemA;
            set => SetProperty(ref _showMenuItemA, value);
        }

        public bool ShowMenuItemB
        {
            get => _showMenuItemB;
            set => SetProperty(ref _showMenuItemB, value);
        }

        public bool ShowMenuItemC
        {
            get => _showMenuItemC;
            set => SetProperty(ref _showMenuItemC, value);
        }

        public bool ShowMenuItemD
        {
            get => _showMenuItemD;
            set => SetProperty(ref _showMenuItemD, value);
        }

        /// <summary>
        /// The audio selection handlers below add to and remove from the set that App.Settings
        /// returns here, then save.
        /// </summary>
        public HashSet<string> SelectedAudioDeviceNames => App.Settings.SelectedAudioDeviceNames;

        public bool ShowHoverBrushComboBox => true;

        public HoverBrush SelectedHoverBrush
        {
            get => App.Settings.SelectedHoverBrush;
            set
            {
                App.Settings.SelectedHoverBrush = value;
                InvokePropertyChanged(nameof(SelectedHoverBrush));
                SaveSettings();
            }
        }

        public ObservableCollection<AudioDeviceModel> AvailableAudioDevices => App.AudioDeviceManager.AvailableAudioDevices;
        public ObservableCollection<VideoDeviceModel> AvailableWebcamDevices => App.VideoDeviceManager.AvailableVideoDevices;

        public ObservableCollection<int> AvailableAudioBitrates => App.AudioDeviceManager.AvailableAudioBitrates;

        /// <summary>
        /// Expression-bodied, so every read builds a new collection with the same five durations.
        /// </summary>
        public ObservableCollection<int> AvailableCountdownDurations => new ObservableCollection<int> { 0, 3, 10, 20, 30 };

        public string SelectedVideo
        {
            get => App.Settings.SelectedVideo;
            set
            {
                App.Settings.SelectedVideo = value;
                InvokePropertyChanged(nameof(SelectedVideo));
                SaveSettings();
            }
        }

        /// <summary>
        /// The dialog opens at the current OutputFolder (reading it may create the folder); only a
        /// true result changes the setting, so cancelling leaves it as it was.
        /// </summary>
        private void SelectOutputFolder(object? obj)
        {
            var dlg = new VistaFolderBrowserDialog
            {
                SelectedPath = OutputFolder,
                ShowNewFolderButton = true
            };

            var result = dlg.ShowDialog();

            if (result == true)
                OutputFolder = dlg.SelectedPath;
        }

        /// <summary>
        /// Same flow as SelectOutputFolder, applied to TempFolder.
        /// </summary>
        private void SelectTempFolder(object? obj)
        {
            var dlg = new VistaFolderBrowserDialog
            {
                SelectedPath = TempFolder,
                ShowNewFolderButton = true
            };

            var result = dlg.ShowDialog();

            if (result == true)
                TempFolder = dlg.SelectedPath;
        }

        private void InitAudioDevices()
        {
            App.AudioDeviceManager.AvailableAudioDevices.CollectionChanged += AvailableAudioDevicesChanged;
            // When a device's selection flag changes, its name is added or removed; HashSet
            // ignores duplicate adds and removals of absent names, then the change is saved.
            App.AudioDeviceManager.AudioDeviceSelectionChanged += model =>
            {
                if (model.IsSelected)
                {
                    SelectedAudioDeviceNames.Add(model.Name);
                }
                else
                {
                    SelectedAudioDeviceNames.Remove(model.Name);
                }
                InvokePropertyChanged(nameof(SelectedAudioDeviceNames));
                SaveSettings();
            };
            // Runs the first sync in init mode, which matters only while no device names have been
            // saved yet.
            CheckSelectedAudioDevices(true);
        }

        private bool IsAudioDeviceSelected(AudioDeviceModel audioDeviceModel)
        {
            return SelectedAudioDeviceNames.Contains(audioDeviceModel.Name);
        }

        private void AvailableAudioDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CheckSelectedAudioDevices();
        }

        private void CheckSelectedAudioDevices(bool init = false)
        {
            // Init mode applies only when the saved set is empty; the devices' current IsSelected
            // flags then seed the set. Otherwise the saved names drive the flags, e.g. saved
            // {"Mic"} with devices Mic and Line marks Mic selected and Line not.
            init = init && SelectedAudioDeviceNames.Count == 0;
            foreach (var audioDeviceModel in App.AudioDeviceManager.AvailableAudioDevices)
            {
                if (init)
                {
                    if (audioDeviceModel.IsSelected)
                    {
                        // Names added here are not followed by SaveSettings, so they are written
                        // on the next save.
                        SelectedAudioDeviceNames.Add(audioDeviceModel.Name);
                    }
                }
                else
                {
                    audioDeviceModel.IsSelected = IsAudioDeviceSelected(audioDeviceModel);
                }
            }
        }

        private void InitVideoDevices()
        {
            App.VideoDeviceManager.AvailableVideoDevices.CollectionChanged += AvailableVideoDevicesChanged;
            // Only selection is handled: deselecting a device leaves SelectedVideo unchanged,
            // while selecting one stores and saves its name.
            App.VideoDeviceManager.VideoDeviceSelectionChanged += model =>
            {
                if (model.IsSelected)
                {
                    SelectedVideo = model.Name;
                }

            };
            // If the manager has finished its first scan, sync now; otherwise the first sync waits
            // for InitialVideoDeviceCheckFinished.
            if (App.VideoDeviceManager.Initialized)
            {
                CheckSelectedVideoDevices();
            }
            else
            {
                App.VideoDeviceManager.InitialVideoDeviceCheckFinished += (_, _) =>
                {
                    CheckSelectedVideoDevices();
                };
            }
        }

        private void AvailableVideoDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // List changes that arrive before the manager reports Initialized are ignored; the
            // finished-check handler does the first sync.
            if (App.VideoDeviceManager.Initialized)
                CheckSelectedVideoDevices();
        }

        /// <summary>
        /// A lone device is always selected and its name saved, even if a different name was
        /// stored; with several devices each is matched by name, e.g. saved "Cam B" selects only
        /// Cam B, and with no devices nothing changes.
        /// </summary>
        private void CheckSelectedVideoDevices()
        {
            if (App.VideoDeviceManager.AvailableVideoDevices.Count == 1)
            {
                SelectedVideo = App.VideoDeviceManager.AvailableVideoDevices[0].Name;
                App.VideoDeviceManager.AvailableVideoDevices[0].IsSelected = true;
            }
            else
            {
                foreach (var videoDeviceModel in App.VideoDeviceManager.AvailableVideoDevices)
                {
                    videoDeviceModel.IsSelected = IsVideoDeviceSelected(videoDeviceModel);
                }
            }
        }

        private bool IsVideoDeviceSelected(VideoDeviceModel videoDeviceModel)
        {
            // string.Equals is ordinal and case-sensitive, and a null SelectedVideo gives false
            // for every device.
            return videoDeviceModel.Name.Equals(SelectedVideo);
        }

        /// <summary>
        /// Builds Videos\AppName\Cache and creates it, then stores it through the TempFolder
        /// setter, which saves as well. On any error the current directory is returned and nothing
        /// is stored, so the next read tries the default again.
        /// </summary>
        private string GetDefaultTempFolder()
        {
            try
            {
                var systemFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
                    Settings.Default.AppName, "Cache");
                if (!Directory.Exists(systemFolder))
                {
                    Directory.CreateDirectory(systemFolder);
                }

                TempFolder = systemFolder;
                SaveSettings();
                return systemFolder;
            }
            catch (Exception e)
            {
                AbstractApplication.Log.Error("Could not create default temp folder", e);

                return Environment.CurrentDirectory;
            }
        }

        /// <summary>
        /// Same flow as GetDefaultTempFolder, but with Videos\AppName and no Cache subfolder.
        /// </summary>
        private string GetDefaultOutputFolder()
        {
            try
            {
                var systemFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
                    Settings.Default.AppName);
                if (!Directory.Exists(systemFolder))
                {
                    Directory.CreateDirectory(systemFolder);
                }

                OutputFolder = systemFolder;
                SaveSettings();
                return systemFolder;
            }
            catch (Exception e)
            {
                AbstractApplication.Log.Error("Could not create default output folder", e);

                return Environment.CurrentDirectory;
            }
        }

        /// <summary>
        /// Reading OutputFolder creates a missing folder or stores the default, so this returns
        /// false mainly when that creation failed.
        /// </summary>
        private bool CanOpenExplorer(object? obj)
        {
            return Directory.Exists(OutputFolder);
        }
        private void OpenExplorer(object? obj)
        {
            Process.Start(OutputFolder);
        }
    }
}
