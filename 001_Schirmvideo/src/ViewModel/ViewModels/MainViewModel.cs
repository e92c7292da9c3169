/*
 * Runs a screen recorder's main screen: the user picks a monitor, a window or a rectangle to
 * capture, recording is allowed only after device and folder checks, and one recording goes from
 * countdown through recording and pause to stop and the save window. The constructor builds the
 * child view models and the monitor list first, because later setters rely on them. It also
 * subscribes to device, language and display changes. While recording, the main window is hidden
 * and either the mini capture widget or the hover-sensitive area window becomes
 * Application.Current.MainWindow and owns the countdown and circle windows. Z-order and extended
 * styles set through User32 keep the rectangle selection window behind the main window while it is
 * being edited and make it a topmost border while recording.
 */
using AbCommons.Commands;
using AbCommons.ViewModels;
using AbDefault;
using AlvaTec;
using AlvaTec.ViewModel.ViewModels;
using AbLanguage;
using AbLog;
using AbLog.Commons;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Schirmvideo.Helper;
using Schirmvideo.Model;
using Schirmvideo.View.Windows;
using Schirmvideo.Win32Api;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Point = System.Windows.Point;

namespace Schirmvideo.ViewModel.ViewModels {
    public class MainViewModel : BaseViewModel {
        /// <summary>
        /// Values for SelectedMainView; ToggleSettings switches between these two and compares
        /// against them.
        /// </summary>
        public const string MainView = "MainView";
        public const string SettingsView = "SettingsView";

        /// <summary>
        /// Heights given to MainWindow.SlideInPanel for each view: 160 for the main view and 660
        /// for the settings view.
        /// </summary>
        public const int MainViewHeight = 160;
        public const int SettingsViewHeight = 660;

        /// <summary>
        /// Flags for User32.SetWindowPos that keep a window's size and position and leave
        /// activation unchanged, so only the z-order changes.
        /// </summary>
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOACTIVATE = 0x0010;
        /// <summary>
        /// Extended window style bits that are ORed into the selection window's GWL_EXSTYLE value
        /// in FixSelectionRectangleWindowBehindMainWindow and ShowRecordingAreaOverlay.
        /// </summary>
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_TOOLWINDOW = 0x00000080;

        public ICommand LoadXescCommand { get; set; }
        public ICommand ToggleMiniCaptureWidgetWindowCommand { get; set; }
        public ICommand ToggleWebcamCommand { get; set; }
        public ICommand ToggleMicrophoneCommand { get; private set; }
        public ICommand TogglePlaybackCommand { get; private set; }
        public ICommand OpenSettingsCommand { get; set; }
        public ICommand ToggleRecordingCommand { get; set; }
        public ICommand SetCapturingAreaForFullscreenCommand { get; set; }
        public ICommand ShowMainWindowCommand { get; set; }
        public ICommand StartCountDownCommand { get; set; }
        public ICommand StartRectangleSelectionCommand { get; set; }
        public ICommand StartWindowSelectionCommand { get; set; }
        public ICommand StopRecordingCommand { get; set; }
        public ICommand WindowClosingCommand { get; set; }

        public CaptureViewModel CaptureViewModel { get; set; }
        public CircleWindowViewModel CircleWindowViewModel { get; set; }
        public CountDownWindowViewModel CountDownWindowViewModel { get; set; }
        public EncoderViewModel EncoderViewModel { get; set; }
        public MiniCaptureWidgetWindowViewModel MiniCaptureWidgetWindowViewModel { get; set; }
        public SelectionRectangleWindowViewModel SelectionRectangleWindowViewModel { get; set; }
        public SettingsViewModel SettingsViewModel { get; set; }
        public AlvaTecSettingsViewModel HotkeySettingsViewModel { get; set; }
        public SaveVideoWindowViewModel SaveVideoWindowViewModel { get; set; }
        public ScreenVideoHotKeyManager ScreenVideoHotKeyManager { get; set; }

        /// <summary>
        /// Declared here, but no code in this class raises it.
        /// </summary>
        public event EventHandler WindowSelectionRequested;

        /// <summary>
        /// This property and the three that follow read and write App.Settings directly and save
        /// the settings at once on every set, so a "do not ask again" choice is saved even if the
        /// app is closed right after.
        /// </summary>
        public bool IsDiscardRecordingDoNotAskAgainSelected {
            get => App.Settings.IsDoNotAskAgainSelected;
            set {
                App.Settings.IsDoNotAskAgainSelected = value;
                InvokePropertyChanged("IsDiscardRecordingDoNotAskAgainSelected");
                SettingsViewModel.SaveSettingsNow();
            }
        }

        /// <summary>
        /// Remembered answer to the discard question: true stands for Yes (delete the capture
        /// file). GetDiscardRecordingResult reads it only while
        /// IsDiscardRecordingDoNotAskAgainSelected is true.
        /// </summary>
        public bool IsDiscardRecordingDoNotAskAgainValue {
            get => App.Settings.DiscardRecording;
            set {
                App.Settings.DiscardRecording = value;
                InvokePropertyChanged("IsDiscardRecordingDoNotAskAgainValue");
                SettingsViewModel.SaveSettingsNow();
            }
        }

        public bool IsFileAlreadyExistsDoNotAskAgainSelected {
            get => App.Settings.IsFileAlreadyExistsDoNotAskAgainSelected;
            set {
                App.Settings.IsFileAlreadyExistsDoNotAskAgainSelected = value;
                InvokePropertyChanged("IsFileAlreadyExistsDoNotAskAgainSelected");
                SettingsViewModel.SaveSettingsNow();
            }
        }

        public bool IsDoNotAskAgainOnVideoDeletionSelected {
            get => App.Settings.IsDoNotAskAgainOnVideoDeletionSelected;
            set {
                App.Settings.IsDoNotAskAgainOnVideoDeletionSelected = value;
                InvokePropertyChanged("IsDoNotAskAgainOnVideoDeletionSelected");
                SettingsViewModel.SaveSettingsNow();
            }
        }


        /// <summary>
        /// Computed on every read from the application information, for example "Title 2020" from a
        /// title and a year; it raises no change notification.
        /// </summary>
        public string Title {
            get => $"{AbstractApplication.AppInformation.Title} {AbstractApplication.AppInformation.Year}";
        }

        public MainWindow MainWindow { get; set; }

        public HoverSensitiveAreaWindow HoverSensitiveAreaWindow { get; set; }

        public MiniCaptureWidgetWindow MiniCaptureWidgetWindow { get; set; }

        public WebcamWindow WebcamWindow { get; set; }

        public SaveVideoWindow SaveVideoWindow { get; set; }

        public CountDownWindow CountDownWindow { get; set; }

        public CircleWindow CircleWindow { get; set; }

        /// <summary>
        /// Set in InitializeCircleWindow from the mini capture widget's presentation source.
        /// </summary>
        private PresentationSource Source { get; set; }

        private bool _isRectangleSelectionInProgress = false;

        public ObservableCollection<ScreenDeviceModel> ScreenDeviceModels { get; private set; } = new ObservableCollection<ScreenDeviceModel>();
        public DispatcherTimer DispatcherTimer { get; set; }
        /// <summary>
        /// A plain auto-property: only DispatcherTimer_Tick raises its change notification, so
        /// ResetTimer's value shows up at the next tick.
        /// </summary>
        public string ElapsedRecordingTime { get; set; }

        /// <summary>
        /// Setting this also sets ShowPopup to the same value, so CanMainWindowClose is false while
        /// a rectangle is being drawn. TogglePopup flips the same ShowPopup flag.
        /// </summary>
        public bool IsRectangleSelectionInProgress {
            get => _isRectangleSelectionInProgress;
            set {
                SetProperty(ref _isRectangleSelectionInProgress, value);
                ShowPopup = value;
            }
        }

        public Point OffsetOfSelectionArea { get; set; }

        public Stopwatch RecordingTimeStopwatch { get; set; }

        public SelectionRectangleWindow SelectionRectangleWindow { get; set; }

        /// <summary>
        /// One-shot flag: AskForDiscardRecording sets it, and the next WindowClosing call clears it
        /// and returns without shutting the application down.
        /// </summary>
        public bool DoNotShutDown { get; set; } = false;

        public bool IsWebcamFeatureEnabled => true;

        private RecordSelectionMode _recordSelectionMode = RecordSelectionMode.FullScreen;
        public RecordSelectionMode RecordSelectionMode {
            get => _recordSelectionMode;
            set => SetProperty(ref _recordSelectionMode, value);
        }

        private string _selectedWindowTitle;
        public string SelectedWindowTitle {
            get => _selectedWindowTitle;
            set => SetProperty(ref _selectedWindowTitle, value);
        }

        private Rect _selectedWindowRect = new Rect();
        public Rect SelectedWindowRect {
            get => _selectedWindowRect;
            set => SetProperty(ref _selectedWindowRect, value);
        }

        private bool _isCountDownActive = false;
        public bool IsCountDownActive {
            get => _isCountDownActive;
            set => SetProperty(ref _isCountDownActive, value);
        }

        private bool _isWebcamAvailable = false;
        public bool IsWebcamAvailable {
            get => _isWebcamAvailable;
            set => SetProperty(ref _isWebcamAvailable, value);
        }

        /// <summary>
        /// Losing the microphone also switches recording from it off, so IsMicrophoneEnabled can
        /// never stay true without an available device. The field is assigned without an equality
        /// check, so every set raises the notification.
        /// </summary>
        private bool _isMicrophoneAvailable;
        public bool IsMicrophoneAvailable {
            get => _isMicrophoneAvailable;
            set {
                _isMicrophoneAvailable = value;
                if (!_isMicrophoneAvailable && IsMicrophoneEnabled) {
                    IsMicrophoneEnabled = false;
                }
                InvokePropertyChanged("IsMicrophoneAvailable");
            }
        }

        /// <summary>
        /// Same rule as IsMicrophoneAvailable, but for playback (render) devices.
        /// </summary>
        private bool _isPlaybackDeviceAvailable;
        public bool IsPlaybackDeviceAvailable {
            get => _isPlaybackDeviceAvailable;
            set {
                _isPlaybackDeviceAvailable = value;
                if (!_isPlaybackDeviceAvailable && IsPlaybackDeviceEnabled) {
                    IsPlaybackDeviceEnabled = false;
                }
                InvokePropertyChanged("IsPlaybackDeviceAvailable");
            }
        }

        private ScreenDeviceModel _selectedScreenDeviceModel;
        /// <summary>
        /// Null and the placeholder entry are stored and announced, but nothing else happens for
        /// them. For a real monitor, the current RecordSelectionMode decides the effect: in
        /// Rectangle mode the recording is unreadied, and in FullScreen mode the capture area
        /// becomes that monitor's bounds. Window mode only persists the choice. Callers that need a
        /// given branch set RecordSelectionMode before assigning this property.
        /// </summary>
        public ScreenDeviceModel SelectedScreenDevice {
            get => _selectedScreenDeviceModel;
            set {
                ScreenDeviceModel previous = _selectedScreenDeviceModel;
                _selectedScreenDeviceModel = value;
                if (_selectedScreenDeviceModel != null && !_selectedScreenDeviceModel.IsPlaceHolder) {
                    if (RecordSelectionMode == RecordSelectionMode.Rectangle) {
                        IsReadyToRecord = false;
                        // Only another real monitor drops the selection window; Enter re-assigns
                        // the monitor (or the placeholder's stand-in) it was drawn on. A selection
                        // left unfinished there ends, so Rectangle starts a new one.
                        if (previous != value && previous?.IsPlaceHolder == false) {
                            IsRectangleSelectionInProgress = false;
                            CloseRectangleSelectionWindow();
                        }
                    }
                    else if (RecordSelectionMode == RecordSelectionMode.FullScreen) {
                        CaptureViewModel.CaptureAreaRectangle = SelectedScreenDevice.Rectangle;
                    }

                    // Persists the monitor ID; InitializeScreenInformation matches it again on the
                    // next start or screen change.
                    App.Settings.SelectedScreenDeviceName = _selectedScreenDeviceModel.ID;
                }

                InvokePropertyChanged("SelectedScreenDevice");
            }
        }

        private bool _isReadyToRecord = false;
        public bool IsReadyToRecord {
            get => _isReadyToRecord;
            set => SetProperty(ref _isReadyToRecord, value);
        }

        private bool _isWebcamEnabled;
        /// <summary>
        /// Turning on without a selected video device is refused: the field keeps its old value and
        /// a notification is shown. The change event still fires, so bound controls read back the
        /// unchanged value.
        /// </summary>
        public bool IsWebcamEnabled {
            get => _isWebcamEnabled;
            set {
                if (value && !App.VideoDeviceManager.DeviceSelected()) {
                    ShowNotification("Schirmvideo.Notification.SelectWebcam");
                }
                else {
                    if (_isWebcamEnabled != value) {
                        AbstractApplication.Log?.Info($"Toggling {nameof(IsWebcamEnabled)} to {value}...");
                    }

                    _isWebcamEnabled = value;
                }

                InvokePropertyChanged("IsWebcamEnabled");
            }
        }

        private bool _isMicrophoneEnabled;
        /// <summary>
        /// Same guard as IsWebcamEnabled, checked against selected capture (microphone) devices.
        /// </summary>
        public bool IsMicrophoneEnabled {
            get => _isMicrophoneEnabled;
            set {
                if (value && !App.AudioDeviceManager.DevicesSelected(DataFlow.Capture)) {
                    ShowNotification("Schirmvideo.Notification.SelectMicrophone");
                }
                else {
                    if (_isMicrophoneEnabled != value) {
                        AbstractApplication.Log?.Info($"Toggling {nameof(IsMicrophoneEnabled)} to {value}...");
                    }

                    _isMicrophoneEnabled = value;
                }

                InvokePropertyChanged("IsMicrophoneEnabled");
            }
        }

        private bool _isPlaybackEnabled;
        /// <summary>
        /// Same guard as IsWebcamEnabled, checked against selected render (playback) devices.
        /// </summary>
        public bool IsPlaybackDeviceEnabled {
            get => _isPlaybackEnabled;
            set {
                if (value && !App.AudioDeviceManager.DevicesSelected(DataFlow.Render)) {
                    ShowNotification("Schirmvideo.Notification.SelectPlayback");
                }
                else {
                    if (_isPlaybackEnabled != value) {
                        AbstractApplication.Log?.Info($"Toggling IsPlaybackEnabled to {value}...");
                    }

                    _isPlaybackEnabled = value;
                }

                InvokePropertyChanged("IsPlaybackDeviceEnabled");
            }
        }

        private string _notificationMessage;
        public string NotificationMessage {
            get => _notificationMessage;
            set => SetProperty(ref _notificationMessage, value);
        }

        private string _selectedMainView;

        public string SelectedMainView {
            get => _selectedMainView;
            set => SetProperty(ref _selectedMainView, value);
        }

        private bool _isRecordPaused = false;
        public bool IsRecordPaused {
            get => _isRecordPaused;
            set => SetProperty(ref _isRecordPaused, value);
        }

        private bool _showPopup = false;
        public bool ShowPopup {
            get => _showPopup;
            set => SetProperty(ref _showPopup, value);
        }

        /// <summary>
        /// The main window may close only when no recording is paused and no popup is flagged;
        /// rectangle selection and hotkey dialogs both raise ShowPopup.
        /// </summary>
        public bool CanMainWindowClose => !IsRecordPaused && !ShowPopup;

        public CollectionViewSource ScreenDeviceCollectionViewSource { get; private set; }

        /// <summary>
        /// Order matters here. The commands and child view models must exist before
        /// InitializeScreenInformation, because that method assigns SelectedScreenDevice, whose
        /// FullScreen branch writes to CaptureViewModel. The collection view source must also exist
        /// first, since that method refreshes its view.
        /// </summary>
        public MainViewModel(ScreenVideoHotKeyManager hotkeyManager) {
            ScreenVideoHotKeyManager = hotkeyManager;
            ScreenVideoHotKeyManager.DialogStatusChanged += DialogStatusChanged;
            SelectedMainView = MainView;
            InitCommands();
            InitViewModels();
            // Sorts the monitors with the primary one first and then by name. ScreenDeviceModels
            // keeps its insertion order, which other code indexes into.
            ScreenDeviceCollectionViewSource = new CollectionViewSource {
                Source = ScreenDeviceModels,
                SortDescriptions = {
                    new SortDescription("IsPrimary", ListSortDirection.Descending),
                    new SortDescription("Name", ListSortDirection.Ascending)
                }
            };
            InitializeScreenInformation();
            CheckForAvailableDevices();
            PrepareStopwatch();
            // Starts in full-screen mode on the chosen monitor; if the placeholder is selected,
            // the first real monitor is used and IsReadyToRecord becomes true.
            SetCapturingAreaForFullscreen(null);
            AbstractApplication.Language.LanguageChanged += LanguageOnLanguageChanged;
            // A display change, like a language change, rebuilds the whole monitor list and
            // selection, because monitor bounds and the translated placeholder text can both
            // change.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += (b, e) => InitializeScreenInformation();
        }

        /// <summary>
        /// The visible argument is ignored: every status change flips ShowPopup, so show and hide
        /// events have to arrive in pairs to stay in step.
        /// </summary>
        private void DialogStatusChanged(object sender, bool visible) {
            TogglePopup();
        }

        private void LanguageOnLanguageChanged(AbLanguage.Model.LanguageMeta newLanguage) {
            InitializeScreenInformation();
        }

        private void InitViewModels() {
            CaptureViewModel = new CaptureViewModel(this);
            SettingsViewModel = new SettingsViewModel(this);
            SaveVideoWindowViewModel = new SaveVideoWindowViewModel(this);
            EncoderViewModel = new EncoderViewModel(this);
            HotkeySettingsViewModel = new AlvaTecSettingsViewModel(App.HotkeyManager, App.Settings);
        }

        /// <summary>
        /// CanExecute predicates tie the device toggles to device availability. Starting the
        /// countdown requires IsReadyToRecord. Pausing or resuming is blocked while the countdown
        /// runs.
        /// </summary>
        private void InitCommands() {
            ToggleMiniCaptureWidgetWindowCommand = new RelayCommand(ToggleMiniCaptureWidgetWindow);
            ToggleWebcamCommand = new RelayCommand(ToggleWebcam, o => IsWebcamAvailable);
            ToggleMicrophoneCommand = new RelayCommand(ToggleRecordFromMicrophone, o => IsMicrophoneAvailable);
            TogglePlaybackCommand = new RelayCommand(ToggleRecordFromPlayback, o => IsPlaybackDeviceAvailable);
            StartCountDownCommand = new RelayCommand(StartCountDown, x => IsReadyToRecord);
            StopRecordingCommand = new RelayCommand(StopRecording);
            ToggleRecordingCommand = new RelayCommand(ToggleRecording, (x) => !IsCountDownActive);
            SetCapturingAreaForFullscreenCommand = new RelayCommand(SetCapturingAreaForFullscreen);
            StartRectangleSelectionCommand = new RelayCommand(StartRectangleSelection);
            StartWindowSelectionCommand = new RelayCommand(StartWindowSelection);
            OpenSettingsCommand = new RelayCommand(ToggleSettings);
            ShowMainWindowCommand = new RelayCommand(ShowMainWindow);
            WindowClosingCommand = new RelayCommand(WindowClosing);
            LoadXescCommand = new RelayCommand(LoadXesc);
        }

        /// <summary>
        /// Rebuilds the list with the translated "select monitor" placeholder at index 0, followed
        /// by one entry per screen in enumeration order. SetCapturingAreaForFullscreen and
        /// SetCapturingAreaForRectangleSelection rely on that order when they take index 1 as the
        /// fallback monitor.
        /// </summary>
        private void InitializeScreenInformation() {
            ScreenDeviceModels.Clear();
            string noSelection = AbstractApplication.Language.GetTranslation("Schirmvideo", "Schirmvideo.SelectMonitor");
            ScreenDeviceModels.Add(new ScreenDeviceModel(null, noSelection, Rectangle.Empty, false, true));
            string lastSelection = App.Settings.SelectedScreenDeviceName;
            ScreenDeviceModel lastSelected = null;
            ScreenDeviceModel primaryScreen = null;

            foreach (WpfScreenResolutionHelper screenHelper in WpfScreenResolutionHelper.AllScreens()) {
                ScreenDeviceModel newModel = new ScreenDeviceModel(screenHelper.ID, screenHelper.DeviceName, screenHelper.DeviceBounds, screenHelper.IsPrimary, false);
                ScreenDeviceModels.Add(newModel);
                // A saved value is matched against the screen ID first and then against the device
                // name. Example: if settings hold a device name instead of an ID, the second test
                // still finds that monitor.
                if (screenHelper.ID.Equals(lastSelection)) {
                    lastSelected = newModel;
                }
                else if (screenHelper.DeviceName.Equals(lastSelection)) { // for downward compatibility
                    lastSelected = newModel;
                }

                if (screenHelper.IsPrimary) {
                    primaryScreen = newModel;
                }
            }

            // Prefers the remembered monitor, then the primary one; if neither is found the
            // selection becomes null.
            SelectedScreenDevice = lastSelected ?? primaryScreen;
            LogScreenInformation();
            ScreenDeviceCollectionViewSource.View.Refresh();
        }

        private void LogScreenInformation() {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine("-----------------------------Screen Information-----------------------------");
            foreach (ScreenDeviceModel screenDevice in ScreenDeviceModels.Where(x => !x.IsPlaceHolder)) {
                messageBuilder.AppendLine($"Monitor: {screenDevice.Name} / {screenDevice.ID} (IsPrimary: {screenDevice.IsPrimary})");
                messageBuilder.AppendLine($"Resolution: {screenDevice.Rectangle.Width}x{screenDevice.Rectangle.Height}");
                messageBuilder.AppendLine($"Position: {screenDevice.Rectangle.Left}x{screenDevice.Rectangle.Top}");
            }

            messageBuilder.AppendLine("-----------------------------");
            AbstractApplication.Log?.Info(messageBuilder.ToString());
        }

        /// <summary>
        /// Checks availability once and then keeps it current through device-manager events. At
        /// startup, microphone and playback recording are switched on only when the device exists,
        /// the saved setting asks for it and a device is selected.
        /// </summary>
        private void CheckForAvailableDevices() {
            CheckIfWebcamAvailable();
            App.VideoDeviceManager.AvailableVideoDevices.CollectionChanged += (b, e) => {
                CheckIfWebcamAvailable();
            };

            // Closing the webcam window runs OnWebcamWindowClosed, which clears WebcamWindow and
            // turns IsWebcamEnabled off. That is why a new window is created and the flag is set
            // again before the window is shown on the newly selected device.
            App.VideoDeviceManager.VideoDeviceSelectionChanged += model => {
                CheckIfWebcamAvailable();
                if (!model.IsSelected) {
                    return;
                }

                if (IsWebcamAvailable && IsWebcamEnabled) {
                    WebcamWindow?.Close();
                    InitializeWebcam();
                    IsWebcamEnabled = true;
                    ShowWebcamWindow();
                }
            };


            CheckIfMicrophoneAvailable();
            CheckIfPlaybackDeviceAvailable();
            if (IsMicrophoneAvailable && App.Settings.IsRecordMicrophoneEnabled && App.AudioDeviceManager.DevicesSelected(DataFlow.Capture)) {
                IsMicrophoneEnabled = true;
            }

            if (IsPlaybackDeviceAvailable && App.Settings.IsRecordPlayBackEnabled && App.AudioDeviceManager.DevicesSelected(DataFlow.Render)) {
                IsPlaybackDeviceEnabled = true;
            }

            // When the device list changes or the selection changes, any enabled audio source
            // whose flow no longer has a selected device is switched off.
            App.AudioDeviceManager.AvailableAudioDevices.CollectionChanged += (b, e) => {
                CheckIfMicrophoneAvailable();
                CheckIfPlaybackDeviceAvailable();
                if (!App.AudioDeviceManager.DevicesSelected(DataFlow.Capture)) {
                    IsMicrophoneEnabled = false;
                }

                if (!App.AudioDeviceManager.DevicesSelected(DataFlow.Render)) {
                    IsPlaybackDeviceEnabled = false;
                }
            };

            App.AudioDeviceManager.AudioDeviceSelectionChanged += b => {
                CheckIfMicrophoneAvailable();
                if (!App.AudioDeviceManager.DevicesSelected(DataFlow.Capture)) {
                    IsMicrophoneEnabled = false;
                }

                CheckIfPlaybackDeviceAvailable();
                if (!App.AudioDeviceManager.DevicesSelected(DataFlow.Render)) {
                    IsPlaybackDeviceEnabled = false;
                }
            };
            AbstractApplication.Log?.Info($"Microphone available: {IsMicrophoneAvailable}; enabled: {IsMicrophoneEnabled}");
            AbstractApplication.Log?.Info($"Playback device available: {IsPlaybackDeviceAvailable}; enabled: {IsPlaybackDeviceEnabled}");
            AbstractApplication.Log?.Info($"Webcam available: {IsWebcamAvailable}; enabled: {IsWebcamEnabled}");
        }

        private void CheckIfMicrophoneAvailable() {
            IsMicrophoneAvailable = App.AudioDeviceManager.DevicesExisting(DataFlow.Capture);
        }

        private void CheckIfPlaybackDeviceAvailable() {
            IsPlaybackDeviceAvailable = App.AudioDeviceManager.DevicesExisting(DataFlow.Render);
        }

        private void CheckIfWebcamAvailable() {
            // A webcam counts as available as soon as the video device list is not empty, whether
            // or not one is selected.
            IsWebcamAvailable = App.VideoDeviceManager.AvailableVideoDevices.Count > 0;
        }

        /// <summary>
        /// The stopwatch measures recording time, and the one-second dispatcher timer only copies
        /// that value into ElapsedRecordingTime on the UI thread.
        /// </summary>
        private void PrepareStopwatch() {
            RecordingTimeStopwatch = new Stopwatch();
            DispatcherTimer = new DispatcherTimer();
            DispatcherTimer.Tick += DispatcherTimer_Tick;
            DispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1);
        }

        /// <summary>
        /// Ticks while paused change nothing, because pausing stops only the stopwatch. Example: an
        /// elapsed time of 1 h 2 min 5.7 s is shown as "01:02:05".
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e) {
            if (RecordingTimeStopwatch.IsRunning) {
                TimeSpan time = RecordingTimeStopwatch.Elapsed;
                if (time <= TimeSpan.Zero) {
                    ElapsedRecordingTime = "00:00:00";
                }
                else {
                    ElapsedRecordingTime = $"{time.Hours:00}:{time.Minutes:00}:{time.Seconds:00}";
                }

                InvokePropertyChanged("ElapsedRecordingTime");
            }
        }

        /// <summary>
        /// Stores the window's bounds before the reference is cleared; ShowWebcamWindow restores
        /// them the next time the window opens.
        /// </summary>
        private void OnWebcamWindowClosed(object sender, EventArgs e) {
            App.Settings.WebcamWindowPosition = WindowPersistenceHelper.GetBoundsRect(WebcamWindow);
            WebcamWindow = null;
            IsWebcamEnabled = false;
        }

        /// <summary>
        /// Closing does nothing while the encoder is busy, and nothing once after DoNotShutDown was
        /// set. Otherwise any capture job still held is stopped and disposed before the application
        /// shuts down.
        /// </summary>
        private void WindowClosing(object obj) {
            if (!EncoderViewModel.IsIdle) {
                return;
            }

            if (DoNotShutDown) {
                DoNotShutDown = false;
                return;
            }

            if (CaptureViewModel.ScreenCaptureJob != null) {
                AbstractApplication.Log?.Info("Aborting recording...");
                CaptureViewModel.ScreenCaptureJob.Stop();
                CaptureViewModel.ScreenCaptureJob.Dispose();
                CloseCircleWindow();
            }

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Switches between the two views and resizes the slide-in panel to match: 160 for the main
        /// view and 660 for the settings view.
        /// </summary>
        private void ToggleSettings(object obj) {
            if (SelectedMainView != SettingsView) {
                SelectedMainView = SettingsView;
                MainWindow.SlideInPanel.Height = SettingsViewHeight;
                return;
            }

            SelectedMainView = MainView;
            MainWindow.SlideInPanel.Height = MainViewHeight;
        }

        /// <summary>
        /// Command form: shows the main window, then closes the window passed as parameter if it is
        /// a Window.
        /// </summary>
        private void ShowMainWindow(object obj) {
            ShowMainWindow();
            (obj as Window)?.Close();
        }

        /// <summary>
        /// Makes sure the mini capture widget exists (still hidden), because StopRecording and the
        /// later owner reassignments use it. A new hover window is created on every call and
        /// becomes the application's main window.
        /// </summary>
        public void ShowHoverSensitiveAreaWindow() {
            if (MiniCaptureWidgetWindow == null) {
                MiniCaptureWidgetWindowViewModel = new MiniCaptureWidgetWindowViewModel(this);
                MiniCaptureWidgetWindow = new MiniCaptureWidgetWindow(this);
            }
            HoverSensitiveAreaWindow = new HoverSensitiveAreaWindow(this);
            Application.Current.MainWindow = HoverSensitiveAreaWindow;
            HoverSensitiveAreaWindow.Show();
        }

        /// <summary>
        /// The countdown and circle windows are moved to the widget before the hover window closes,
        /// since WPF closes owned windows together with their owner.
        /// </summary>
        public void HideHoverSensitiveAreaWindow() {
            ShowMiniCaptureWidgetWindow();
            CountDownWindow.Owner = MiniCaptureWidgetWindow;
            if (App.Settings.ShowMouseClickVisualization && CircleWindow != null) {
                CircleWindow.Owner = MiniCaptureWidgetWindow;
            }

            CloseHoverSensitiveAreaWindow();
        }

        public void CloseHoverSensitiveAreaWindow() {
            HoverSensitiveAreaWindow?.Close();
            HoverSensitiveAreaWindow = null;
        }

        /// <summary>
        /// Pairs with HideMainWindow: hotkeys are registered only while the main window is shown
        /// and unregistered when it is hidden.
        /// </summary>
        public void ShowMainWindow() {
            AbstractApplication.Log?.Info("Showing main window...");
            Application.Current.MainWindow = MainWindow;
            MainWindow.RegisterHotkeys();
            MainWindow.ShowInTaskbar = true;
            MainWindow.Show();
        }

        private void HideMainWindow() {
            AbstractApplication.Log?.Info("Hiding main window...");
            MainWindow.UnregisterHotkeys();
            MainWindow.Hide();
            MainWindow.ShowInTaskbar = false;
            MainWindow.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Creates the widget on first use; the widget becomes the application's main window and
        /// takes focus.
        /// </summary>
        public void ShowMiniCaptureWidgetWindow() {
            if (MiniCaptureWidgetWindow == null) {
                MiniCaptureWidgetWindowViewModel = new MiniCaptureWidgetWindowViewModel(this);
                MiniCaptureWidgetWindow = new MiniCaptureWidgetWindow(this);
            }

            Application.Current.MainWindow = MiniCaptureWidgetWindow;
            MiniCaptureWidgetWindow.ShowInTaskbar = true;
            MiniCaptureWidgetWindow.Visibility = Visibility.Visible;
            MiniCaptureWidgetWindow.Show();
            MiniCaptureWidgetWindow.Activate();
        }

        /// <summary>
        /// The hover window is shown first, so the application still has a main window when the
        /// widget is hidden.
        /// </summary>
        private void HideMiniCaptureWidgetWindow() {
            ShowHoverSensitiveAreaWindow();
            MiniCaptureWidgetWindow.Hide();
            MiniCaptureWidgetWindow.ShowInTaskbar = false;
            MiniCaptureWidgetWindow.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// A missing hover window means the widget is currently showing, so the call hides it;
        /// otherwise the hover window is replaced by the widget.
        /// </summary>
        public void ToggleMiniCaptureWidgetWindow(object obj) {
            if (HoverSensitiveAreaWindow == null) {
                AbstractApplication.Log.Info("Hide MiniCaptureWidget");
                HideMiniCaptureWidgetWindow();
            }
            else {
                AbstractApplication.Log.Info("Show MiniCaptureWidget");
                HideHoverSensitiveAreaWindow();
            }
        }

        public void CloseMiniCaptureWidgetWindow() {
            AbstractApplication.Log?.Info("Closing capture widget...");
            MiniCaptureWidgetWindow?.Close();
            MiniCaptureWidgetWindow = null;
        }

        /// <summary>
        /// Without a file name, the capture path is used. A new window is created on each call with
        /// this view model as its data context, so the save window binds to the same properties.
        /// </summary>
        public void ShowSaveVideoWindow(string fileName = null) {
            if (string.IsNullOrWhiteSpace(fileName)) {
                fileName = CaptureViewModel.CaptureFilePath;
            }

            AbstractApplication.Log?.Info($"Showing save window for '{fileName}'...");
            SaveVideoWindowViewModel.UpdateFilenames(fileName);
            SaveVideoWindow = new SaveVideoWindow();
            Application.Current.MainWindow = SaveVideoWindow;
            SaveVideoWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SaveVideoWindow.DataContext = this;
            SaveVideoWindow.Show();
            SaveVideoWindow.Activate();
        }


        public void CloseSaveVideoWindow() {
            AbstractApplication.Log?.Info("Closing save window...");
            SaveVideoWindow.Close();
            SaveVideoWindow = null;
        }

        /// <summary>
        /// The owner matches whichever window StartCountDown showed: the widget when it is enabled,
        /// otherwise the hover-sensitive area window.
        /// </summary>
        private void ShowCountDownWindow() {
            AbstractApplication.Log?.Info("Showing countdown...");
            CountDownWindowViewModel = new CountDownWindowViewModel(this);
            CountDownWindow = new CountDownWindow(this);
            if (SettingsViewModel.IsShowWidgetSelected) {
                CountDownWindow.Owner = MiniCaptureWidgetWindow;
            }
            else {
                CountDownWindow.Owner = HoverSensitiveAreaWindow;
            }
            CountDownWindow.Show();
        }

        /// <summary>
        /// RecordingStopped is set before Close so the window can tell, while it closes, whether
        /// the recording was stopped. Both references are cleared even when no window existed.
        /// </summary>
        private void CloseCountDownWindow(bool stoppedRecording = false) {
            AbstractApplication.Log?.Info($"Closing countdown (stopped recording: {stoppedRecording})...");
            if (CountDownWindow != null) {
                CountDownWindow.RecordingStopped = stoppedRecording;
                CountDownWindow.Close();
            }

            CountDownWindowViewModel = null;
            CountDownWindow = null;
        }

        /// <summary>
        /// MainWindow.Owner is cleared first because FixSelectionRectangleWindowBehindMainWindow
        /// makes the selection window the owner of the main window, and closing an owner also
        /// closes the windows it owns.
        /// </summary>
        private void CloseRectangleSelectionWindow() {
            if (SelectionRectangleWindow != null) {
                SelectionRectangleWindow.StopRecordingBorderBlink();
                MainWindow.Owner = null;
                SelectionRectangleWindow.Close();
                SelectionRectangleWindow = null;
                SelectionRectangleWindowViewModel = null;
            }
        }

        public void TogglePopup() {
            ShowPopup = !ShowPopup;
        }

        /// <summary>
        /// Stopwatch.Start continues from the elapsed time it already has, so resuming after a
        /// pause keeps counting. Example: paused at 00:01:10, resumed, the next seconds show
        /// 00:01:11 and on.
        /// </summary>
        public void StartTimer() {
            AbstractApplication.Log?.Info("Starting timer...");
            RecordingTimeStopwatch.Start();
            DispatcherTimer.Start();
        }

        private void ResetTimer() {
            AbstractApplication.Log?.Info("Resetting timer...");
            RecordingTimeStopwatch.Reset();
            ElapsedRecordingTime = "00:00:00";
        }

        /// <summary>
        /// The cache and output folders must each exist and be writable; the first failed check
        /// shows a ten-second notification and nothing else happens. Once checks pass,
        /// IsCountDownActive disables ToggleRecordingCommand and sends StopRecording down its
        /// countdown branch.
        /// </summary>
        public void StartCountDown(object obj) {
            if (!IsCacheFolderExisting()) {
                ShowNotification("Schirmvideo.Notification.MissingCacheDirectory", 10000);
                return;
            }

            if (!FileAccessHelper.IsDirectoryWritable(SettingsViewModel.TempFolder)) {
                ShowNotification("Schirmvideo.Notification.NoWritingInCacheDirectoryPossible", 10000);
                return;
            }

            if (!IsOutputFolderExisting()) {
                ShowNotification("Schirmvideo.Notification.MissingOutputDirectory", 10000);
                return;
            }

            if (!FileAccessHelper.IsDirectoryWritable(SettingsViewModel.OutputFolder)) {
                ShowNotification("Schirmvideo.Notification.NoWritingInOutputDirectoryPossible", 10000);
                return;
            }

            IsCountDownActive = true;
            // In Rectangle mode the selection window stays open because ShowRecordingAreaOverlay
            // turns it into the recording border.
            if (RecordSelectionMode != RecordSelectionMode.Rectangle) {
                CloseRectangleSelectionWindow();
            }
            ResetTimer();
            HideMainWindow();
            if (SettingsViewModel.IsShowWidgetSelected) {
                ShowMiniCaptureWidgetWindow();
            }
            else {
                ShowHoverSensitiveAreaWindow();
            }

            // If preparing fails, StopRecording runs its countdown branch, which releases the job
            // and brings the main window back before the error box is shown.
            try {
                CaptureViewModel.PrepareRecording();
                ShowCountDownWindow();
            }
            catch (Exception exception) {
                AbstractApplication.Log?.Error("Error while preparing and starting recording", exception);
                StopRecording(null);
                string error = AbstractApplication.Language.GetTranslation("Schirmvideo.Error");
                MessageBox.Show(AbstractApplication.Language.GetTranslation("Schirmvideo.ErrorWhileStartingRecord"), error, MessageBoxButton.OK);
            }
        }

        private bool IsCacheFolderExisting() {
            return Directory.Exists(SettingsViewModel.TempFolder);
        }

        private bool IsOutputFolderExisting() {
            return Directory.Exists(SettingsViewModel.OutputFolder);
        }

        /// <summary>
        /// Clearing IsCountDownActive re-enables pause and resume and sends a later StopRecording
        /// down its saving branch. The timer starts before the job, so a failing Start is undone by
        /// AbortRecording.
        /// </summary>
        public void StartRecording() {
            IsCountDownActive = false;
            StartTimer();
            AbstractApplication.Log?.Info("Starting to record...");
            try {
                CaptureViewModel.ScreenCaptureJob.Start();
                InitializeCircleWindow();
                ShowRecordingAreaOverlay();
            }
            catch (Exception exception) {
                AbstractApplication.Log?.Error("Error when starting recording", exception);
                AbortRecording(true);
            }
        }

        /// <summary>
        /// Undoes a started recording without offering to save: timers stop, the job is disposed,
        /// the webcam is switched off, and the recording windows close behind a shown main window.
        /// The error box runs through Task.Run so this teardown continues without waiting for the
        /// user.
        /// </summary>
        private void AbortRecording(bool error = false) {
            if (error) {
                var title = AbstractApplication.Language?.GetTranslation("Schirmvideo.Error");
                var reason = AbstractApplication.Language?.GetTranslation("Schirmvideo.ErrorWhileStartingRecord");
                Task.Run(() => MessageBox.Show(reason, title, MessageBoxButton.OK));
            }
            DispatcherTimer?.Stop();
            RecordingTimeStopwatch.Stop();
            CaptureViewModel.ScreenCaptureJob?.Dispose();
            CaptureViewModel.ScreenCaptureJob = null;
            IsWebcamEnabled = false;
            WebcamWindow?.Close();
            IsRecordPaused = false;
            ShowMainWindow();
            CloseMiniCaptureWidgetWindow();
            CloseHoverSensitiveAreaWindow();
            CloseCircleWindow();
            CloseRectangleSelectionWindow();
        }

        /// <summary>
        /// Can be called from any thread: the work is queued on the UI dispatcher, the error box is
        /// shown there and waited for, and then AbortRecording runs without a second message.
        /// Without a current Application nothing runs.
        /// </summary>
        public void HandleRecordingFailure(Exception exception) {
            Application.Current?.Dispatcher.BeginInvoke(
                new Action(() => {
                    AbstractApplication.Log?.Error("Recording stopped unexpectedly", exception);
                    var error = AbstractApplication.Language?.GetTranslation("Schirmvideo.Error");
                    var reason = AbstractApplication.Language?.GetTranslation("Schirmvideo.ErrorWhileStartingRecord");
                    MessageBox.Show(reason, error, MessageBoxButton.OK);

                    AbortRecording(false);
                })
            );
        }

        /// <summary>
        /// Two paths. During the countdown, the prepared job is dropped and the main window
        /// returns. During recording, the job is stopped, the webcam is switched off and the save
        /// window opens with the file that was written. Both paths clear the pause flag and close
        /// the widget and the hover window.
        /// </summary>
        public void StopRecording(object obj) {
            if (IsCountDownActive) {
                CloseCountDownWindow(true);
                // The job prepared for this countdown never started; it is released here.
                CaptureViewModel.ScreenCaptureJob?.Dispose();
                CaptureViewModel.ScreenCaptureJob = null;
                CloseRectangleSelectionWindow();
                // Both windows StartCountDown can show create the widget, so it exists here; its
                // hotkeys are released before the main window registers its own.
                MiniCaptureWidgetWindow.UnregisterHotkeys();
                ShowMainWindow();
            }
            else {
                CloseCountDownWindow();
                RecordingTimeStopwatch.Stop();
                string captureFilePath = CaptureViewModel.CaptureFilePath;
                if (CaptureViewModel.ScreenCaptureJob != null) {
                    // The job's own output name wins over CaptureViewModel.CaptureFilePath, which
                    // is used when the job reports none.
                    captureFilePath = CaptureViewModel.ScreenCaptureJob.OutputScreenCaptureFileName ?? captureFilePath;
                    AbstractApplication.Log?.Info("Stopping recording...");
                    try {
                        // A paused job is resumed before Stop is called.
                        if (IsRecordPaused) {
                            CaptureViewModel.ScreenCaptureJob.Resume();
                        }

                        CaptureViewModel.ScreenCaptureJob.Stop();
                        CaptureViewModel.ScreenCaptureJob.Dispose();
                        CloseCircleWindow();
                    }
                    catch (Exception exception) {
                        AbstractApplication.Log?.Error("Recording could not be stopped.", exception);
                        CaptureViewModel.ScreenCaptureJob.Dispose();
                    }

                    // The job is disposed and its reference cleared, whether Stop succeeded or
                    // failed.
                    CaptureViewModel.ScreenCaptureJob = null;
                }

                // Called with null, so ToggleWebcam switches the flag off and closes the webcam
                // window.
                if (IsWebcamEnabled) {
                    ToggleWebcam(null);
                }

                CloseRectangleSelectionWindow();
                ShowSaveVideoWindow(captureFilePath);
            }

            IsRecordPaused = false;
            CloseMiniCaptureWidgetWindow();
            CloseHoverSensitiveAreaWindow();
        }

        /// <summary>
        /// A null argument toggles IsRecordPaused and the job together. A non-null argument leaves
        /// the flag alone and makes the job follow it: a paused flag pauses the job, a clear flag
        /// resumes it. Example: paused and called with an object, the job is paused again and the
        /// flag stays true.
        /// </summary>
        public void ToggleRecording(object obj) {
            bool forceCommand = obj != null;
            if ((!IsRecordPaused && !forceCommand) || (IsRecordPaused && forceCommand)) {
                if (!forceCommand) {
                    IsRecordPaused = true;
                }

                AbstractApplication.Log?.Info("Pausing recording...");
                CaptureViewModel.ScreenCaptureJob.Pause();

                RecordingTimeStopwatch.Stop();
            }
            else {
                if (!forceCommand) {
                    IsRecordPaused = false;
                }

                StartTimer();
                AbstractApplication.Log?.Info("Resuming recording...");
                CaptureViewModel.ScreenCaptureJob.Resume();
            }
        }

        /// <summary>
        /// Only an existing file whose extension equals ".xesc" exactly is accepted; string.Equals
        /// is case-sensitive here, so ".XESC" is rejected. The file then goes straight to the save
        /// window in place of a new recording.
        /// </summary>
        public void LoadXesc(object obj) {
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Filter = AbstractApplication.Language.GetTranslation("Schirmvideo.LoadXesc.FilterDesc") + " (*.xesc)|*.xesc";
            fileDialog.Multiselect = false;
            fileDialog.InitialDirectory = SettingsViewModel.TempFolder;
            if (fileDialog.ShowDialog(Application.Current.MainWindow) == true && File.Exists(fileDialog.FileName) && Path.GetExtension(fileDialog.FileName).Equals(".xesc")) {
                HideMainWindow();
                ShowSaveVideoWindow(fileDialog.FileName);
            }
        }

        public void RequestCancelEncoding(Window window, string sourceFileName = null) {
            // Cancelling a running encoding is always asked; the discard dialog's "do not ask
            // again" is not for this question.
            bool isSaveVideoWindow = window.GetType() == typeof(SaveVideoWindow);
            if (IsEncodingFinished() || isSaveVideoWindow) {
                AskForDiscardRecording(window, sourceFileName);
                return;
            }
            else {
                CancelEncoding(window, false);
            }
        }

        /// <summary>
        /// True only when the user answers Yes; closing the dialog any other way counts as No.
        /// </summary>
        public bool RequestInsufficientSpaceConfirmation(Window window, long freeSpaceBytes, string driveName) {
            return AskForInsufficientSpaceConfirmation(window, freeSpaceBytes, driveName) == System.Windows.Forms.DialogResult.Yes;
        }

        private bool IsEncodingFinished() {
            // IsDone is set when the run ends; the finish animation completes 1.5 seconds later,
            // while the window already takes clicks.
            return EncoderViewModel.IsDone;
        }

        /// <summary>
        /// For the save window, the dialog result decides what happens. Yes deletes the capture
        /// file and No keeps it; in both cases the main window returns and DoNotShutDown keeps the
        /// following close from ending the application. Any other result re-shows the window and
        /// leaves it open.
        /// </summary>
        private void AskForDiscardRecording(Window window, string sourceFileName) {
            if (window.GetType() == typeof(SaveVideoWindow)) {
                var discardResult = GetDiscardRecordingResult(window);
                switch (discardResult) {
                    case System.Windows.Forms.DialogResult.No:
                        break;
                    case System.Windows.Forms.DialogResult.Yes:
                        DeleteCaptureFile(sourceFileName);
                        break;
                    default:
                        window.Show();
                        return;
                }

                DoNotShutDown = true;
            }

            ShowMainWindow();
            window.Close();
        }

        /// <summary>
        /// A remembered choice is used without a dialog. Otherwise the dialog is shown, and if its
        /// "do not ask again" box is ticked the answer is stored as Yes or not Yes. Example: Cancel
        /// with the box ticked stores false, so later calls return No.
        /// </summary>
        private System.Windows.Forms.DialogResult GetDiscardRecordingResult(Window window) {
            var retVal = System.Windows.Forms.DialogResult.Cancel;
            if (IsDiscardRecordingDoNotAskAgainSelected) {
                retVal = IsDiscardRecordingDoNotAskAgainValue ? System.Windows.Forms.DialogResult.Yes : System.Windows.Forms.DialogResult.No;
            }
            else {
                retVal = AskForDiscardConfirmation(window);
                if (IsDiscardRecordingDoNotAskAgainSelected) {
                    IsDiscardRecordingDoNotAskAgainValue = retVal == System.Windows.Forms.DialogResult.Yes;
                }
            }

            return retVal;
        }

        /// <summary>
        /// With false, the user is asked first. While the dialog is open, a running encoding reads
        /// as idle, so WindowClosing does not return at its first check. The return value tells
        /// whether cancellation went ahead.
        /// </summary>
        private bool CancelEncoding(Window window, bool cancelEncoding) {
            if (!cancelEncoding) {
                bool wasEncoding = !(EncoderViewModel.IsDone || EncoderViewModel.IsIdle);
                if (wasEncoding) {
                    EncoderViewModel.IsIdle = true;
                }

                cancelEncoding = AskForCancelConfirmation(window) == System.Windows.Forms.DialogResult.Yes;
                // After No, an encoding still running is busy again, so a later close is ignored.
                if (wasEncoding && !cancelEncoding && !EncoderViewModel.IsDone) {
                    EncoderViewModel.IsIdle = false;
                }
            }

            // A confirmed cancel goes to the one-argument overload, which stops the encoder and
            // closes the window.
            if (cancelEncoding && EncoderViewModel != null) {
                CancelEncoding(window);
            }

            return cancelEncoding;
        }

        private System.Windows.Forms.DialogResult AskForCancelConfirmation(Window window) {
            return YesNoDialog(window, Application.Current.TryFindResource("Schirmvideo.ConfirmCancelEncoding").ToString(), false);
        }

        private System.Windows.Forms.DialogResult AskForDiscardConfirmation(Window window) {
            return YesNoDialog(window, Application.Current.TryFindResource("Schirmvideo.ConfirmDiscardRecording").ToString(), true);
        }

        private System.Windows.Forms.DialogResult AskForInsufficientSpaceConfirmation(Window window, long freeSpaceBytes, string driveName) {
            var freeSpaceFormatted = DataSizeHelper.ByteSizeToString(freeSpaceBytes);
            return YesNoDialog(window, string.Format(AbstractApplication.Language.GetTranslation("Schirmvideo.ConfirmInsufficientFreeSpace"), freeSpaceFormatted, driveName), false);
        }

        /// <summary>
        /// Shows a modal dialog centered on the owner window and reads its result after ShowDialog
        /// returns; callers treat any result other than Yes as a refusal.
        /// </summary>
        private System.Windows.Forms.DialogResult YesNoDialog(Window window, string question, bool showDoNotAskAgain) {
            YesNoDialog yesNoDialog = new YesNoDialog(question, showDoNotAskAgain) { Owner = window, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            yesNoDialog.ShowDialog();
            var retVal = yesNoDialog.DialogResult;
            yesNoDialog.Close();
            return retVal;
        }

        private void CancelEncoding(Window encodingWindow) {
            EncoderViewModel.CancelEncoding();
            ShowMainWindow();
            encodingWindow.Close();
        }

        /// <summary>
        /// The mode is set before SelectedScreenDevice is re-assigned, so the setter takes its
        /// FullScreen branch and sets the capture area to the monitor's bounds. The placeholder
        /// falls back to index 1, the first real monitor.
        /// </summary>
        private void SetCapturingAreaForFullscreen(object obj) {
            RecordSelectionMode = RecordSelectionMode.FullScreen;
            CloseRectangleSelectionWindow();
            SelectedScreenDevice = SelectedScreenDevice.IsPlaceHolder ? ScreenDeviceModels[1] : SelectedScreenDevice;
            IsReadyToRecord = true;
        }

        /// <summary>
        /// Any rectangle selection is dropped, and an overlay window lets the user pick a window.
        /// Cancelling falls back to full screen. A pick sets the capture area, title and
        /// SelectedWindowRect and marks the recorder ready.
        /// </summary>
        private void StartWindowSelection(object obj) {
            RecordSelectionMode = RecordSelectionMode.Window;
            CloseRectangleSelectionWindow();
            CaptureWindow captureWindow = new CaptureWindow();
            captureWindow.Cancelled += (s, e) => {
                captureWindow.Close();
                SetCapturingAreaForFullscreenCommand.Execute(null);
                ShowMainWindowAfterSelection();
            };

            captureWindow.WindowSelected += (s, e) => {
                Int32Rect intersectedRect = ScreenCapture.GetWindowActualRect(captureWindow.SelectedHWnd);
                ShowMainWindowAfterSelection();
                // The capture area gets the border correction from
                // SetCapturingAreaForWindowSelection, while SelectedWindowRect below keeps the
                // uncorrected rectangle.
                SetCapturingAreaForWindowSelection(intersectedRect.Width, intersectedRect.Height, intersectedRect.X, intersectedRect.Y);
                string windowTitle = GetSelectedWindowTitle(captureWindow.SelectedHWnd);
                // An untitled window is shown under the translated generic "Window" label.
                SelectedWindowTitle = string.IsNullOrWhiteSpace(windowTitle) ? AbstractApplication.Language.GetTranslation("Schirmvideo.Window") : windowTitle;
                SelectedWindowRect = new Rect(intersectedRect.X, intersectedRect.Y, intersectedRect.Width, intersectedRect.Height);
                captureWindow.Close();
                captureWindow = null;
                System.GC.Collect();
                IsReadyToRecord = true;
            };

            // A black brush with alpha 1 of 255 gives the overlay a nearly invisible but not fully
            // transparent background.
            captureWindow.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(1, 0, 0, 0));
            captureWindow.Show();
        }

        /// <summary>
        /// GetWindowText counts the terminating null in its 100-character limit, so titles longer
        /// than 99 characters come back cut. A window without a title, or a failed call, gives an
        /// empty string.
        /// </summary>
        private string GetSelectedWindowTitle(IntPtr hWnd) {
            int chars = 100;
            StringBuilder buffer = new StringBuilder(chars);
            User32.GetWindowText(hWnd, buffer, chars);
            return buffer.ToString();
        }

        /// <summary>
        /// The placeholder's empty rectangle is skipped. Only the first monitor whose top edge is
        /// 16 above the window's top triggers the correction. Example: a window at (-16, -16) sized
        /// 1952x1096 on a monitor at (0, 0) is captured as (0, 0) sized 1920x1060.
        /// </summary>
        private void SetCapturingAreaForWindowSelection(int width, int height, int offsetX, int offsetY) {
            foreach (ScreenDeviceModel screen in ScreenDeviceModels) {
                if (screen.Rectangle == Rectangle.Empty) {
                    continue;
                }

                if (offsetY == screen.Rectangle.Y - 16) {
                    // Add/remove the border size of the resizable border.
                    width -= 32;
                    height -= 36;
                    offsetX += 16;
                    offsetY += 16;
                    break;
                }
            }

            CaptureViewModel.CaptureAreaRectangle = new Rectangle(offsetX, offsetY, width, height);
        }

        /// <summary>
        /// Repeated calls while a selection is running do nothing. A window that already exists is
        /// made editable again. It gets back the extended style that
        /// FixSelectionRectangleWindowBehindMainWindow changed, and the main window, no longer
        /// owned by it, is placed just below it. A new window starts from the saved rectangle
        /// instead.
        /// </summary>
        private void StartRectangleSelection(object obj) {
            if (!IsRectangleSelectionInProgress) {
                IsRectangleSelectionInProgress = true;
                IsReadyToRecord = false;
                if (SelectionRectangleWindow != null) {
                    SelectionRectangleWindowViewModel.ShowInstructions = true;
                    IntPtr selectionRectangleWindowWinHandle = new WindowInteropHelper(SelectionRectangleWindow).Handle;
                    User32.SetWindowLong(selectionRectangleWindowWinHandle, User32.GWL_EXSTYLE, SelectionRectangleWindow.ExtendedStyle);
                    // Passing the selection window as the insert-after handle puts the main window
                    // directly below it in z-order.
                    User32.SetWindowPos(new WindowInteropHelper(MainWindow).Handle, selectionRectangleWindowWinHandle, 0, 0, 0, 0,
                        SWP_NOSIZE | SWP_NOMOVE);
                    MainWindow.Owner = null;
                    SelectionRectangleWindow.Activate();
                }
                else {
                    SelectionRectangleWindowViewModel = new SelectionRectangleWindowViewModel(this);
                    SelectionRectangleWindow = new SelectionRectangleWindow(this);

                    // restore last selection rectangle if available
                    RestoreSelectionRectangle();
                }

                Application.Current.MainWindow = SelectionRectangleWindow;
                SelectionRectangleWindow.Show();
            }
        }

        /// <summary>
        /// Uses the scaled (pixel) values, rounded by Convert.ToInt32, relative to the selected
        /// monitor. Example: point (100.4, 50.6) on a monitor at (1920, 0) gives the capture origin
        /// (2020, 51). The mode is set first so the SelectedScreenDevice setter takes its Rectangle
        /// branch, which unreadies. IsReadyToRecord is set after it for that reason.
        /// </summary>
        public void SetCapturingAreaForRectangleSelection(Border border) {
            AbstractApplication.Log?.Info($"Border Width: {border.Width}, Height: {border.Height}");
            AbstractApplication.Log?.Info($"ScaledBorder Width: {SelectionRectangleWindowViewModel.ScaledRecordBorderSizeObjectWidth}, Height: {SelectionRectangleWindowViewModel.ScaledRecordBorderSizeObjectHeight}");
            RecordSelectionMode = RecordSelectionMode.Rectangle;
            int borderWidth = Convert.ToInt32(SelectionRectangleWindowViewModel.ScaledRecordBorderSizeObjectWidth);
            int borderHeight = Convert.ToInt32(SelectionRectangleWindowViewModel.ScaledRecordBorderSizeObjectHeight);
            int rectLocationX = Convert.ToInt32(SelectionRectangleWindowViewModel.ScaledRectPoint.X);
            int rectLocationY = Convert.ToInt32(SelectionRectangleWindowViewModel.ScaledRectPoint.Y);
            SelectedScreenDevice = SelectedScreenDevice.IsPlaceHolder ? ScreenDeviceModels[1] : SelectedScreenDevice;
            IsReadyToRecord = true;
            // Monitor offset is added because the selection window's coordinates start at its
            // monitor's top-left corner, while the capture area uses desktop coordinates.
            CaptureViewModel.CaptureAreaRectangle = new Rectangle(rectLocationX + SelectedScreenDevice.Rectangle.X,
                rectLocationY + SelectedScreenDevice.Rectangle.Y,
                borderWidth,
                borderHeight);
            SelectionRectangleWindowViewModel.ShowInstructions = false;
            SelectionRectangleWindowViewModel.ShowSelectionFill = true;
            SelectionRectangleWindowViewModel.DimOverlayOpacity = 0.7;
            SelectionRectangleWindowViewModel.IsRecordingIndicator = false;
            IsRectangleSelectionInProgress = false;
            // Saved on every confirmed selection, so RestoreSelectionRectangle can offer it when a
            // new selection window is created.
            SaveSelectionRectangle();
            ActivateMainWindowAfterRectangleSelection();
        }

        /// <summary>
        /// The main window is activated before the selection window closes;
        /// CloseRectangleSelectionWindow clears the owner link that
        /// FixSelectionRectangleWindowBehindMainWindow set up here.
        /// </summary>
        public void UnreadyRectangleSelection() {
            IsReadyToRecord = false;
            IsRectangleSelectionInProgress = false;
            ActivateMainWindowAfterRectangleSelection();
            CloseRectangleSelectionWindow();
        }

        private void ActivateMainWindowAfterRectangleSelection() {
            FixSelectionRectangleWindowBehindMainWindow();
            ShowMainWindowAfterSelection(true);
        }

        /// <summary>
        /// With raiseAboveSelection, IntPtr.Zero is HWND_TOP, so the main window moves to the top
        /// of the z-order without being activated. Activate then gives it focus.
        /// </summary>
        private void ShowMainWindowAfterSelection(bool raiseAboveSelection = false) {
            AbstractApplication.Log?.Info("Show MainWindow after selection");
            Application.Current.MainWindow = MainWindow;
            if (raiseAboveSelection) {
                User32.SetWindowPos(new WindowInteropHelper(MainWindow).Handle, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
            }
            MainWindow.Activate();
        }

        /// <summary>
        /// Places the selection window directly under the main window and adds WS_EX_TRANSPARENT
        /// and WS_EX_TOOLWINDOW to its extended style. It then makes the selection window the main
        /// window's owner, so the owned main window stays above it. StartRectangleSelection
        /// reverses these changes when editing starts again.
        /// </summary>
        public void FixSelectionRectangleWindowBehindMainWindow() {
            // Put Selection Rectangle right behind Main Window
            IntPtr selectionWindowHandle = new WindowInteropHelper(SelectionRectangleWindow).Handle;
            IntPtr mainWindowHandle = new WindowInteropHelper(MainWindow).Handle;

            User32.SetWindowPos(selectionWindowHandle, mainWindowHandle, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);

            int selectionWinExStyle = User32.GetWindowLong(selectionWindowHandle, User32.GWL_EXSTYLE);
            User32.SetWindowLong(selectionWindowHandle, User32.GWL_EXSTYLE, selectionWinExStyle | WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW);
            MainWindow.Owner = SelectionRectangleWindow;
        }

        /// <summary>
        /// Only Rectangle mode with an open selection window gets the overlay: dimming and fill are
        /// removed, the recording indicator appears, and the window becomes topmost with the
        /// transparent and tool-window style bits. The main window is detached first so it is not
        /// tied to the topmost border.
        /// </summary>
        private void ShowRecordingAreaOverlay() {
            if (RecordSelectionMode != RecordSelectionMode.Rectangle || SelectionRectangleWindow == null) {
                return;
            }

            SelectionRectangleWindowViewModel.DimOverlayOpacity = 0;
            SelectionRectangleWindowViewModel.ShowSelectionFill = false;
            SelectionRectangleWindowViewModel.IsRecordingIndicator = true;
            MainWindow.Owner = null;
            IntPtr selectionRectangleWindowWinHandle = new WindowInteropHelper(SelectionRectangleWindow).Handle;
            int windowExStyle = User32.GetWindowLong(selectionRectangleWindowWinHandle, User32.GWL_EXSTYLE);
            User32.SetWindowLong(selectionRectangleWindowWinHandle,
                User32.GWL_EXSTYLE,
                windowExStyle | WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW);
            SelectionRectangleWindow.Topmost = true;
            // new IntPtr(-1) is HWND_TOPMOST, matching the WPF Topmost flag set just above.
            User32.SetWindowPos(selectionRectangleWindowWinHandle, new IntPtr(-1), 0, 0, 0, 0,
                SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
            // The blinking stops in CloseRectangleSelectionWindow.
            SelectionRectangleWindow.StartRecordingBorderBlink();
            SelectionRectangleWindow.Show();
            AbstractApplication.Log?.Info("Showing recording area border indicator.");
        }

        /// <summary>
        /// Creates the window only once, so the Closed handler is attached once per window;
        /// OnWebcamWindowClosed clears the reference and the next call builds a new one.
        /// </summary>
        public void InitializeWebcam() {
            if (WebcamWindow == null) {
                WebcamWindow = new WebcamWindow(this);
                WebcamWindow.Closed += OnWebcamWindowClosed;
            }
        }

        /// <summary>
        /// Same pattern as ToggleRecording: null toggles IsWebcamEnabled and the window together,
        /// while a non-null argument leaves the flag alone. With a non-null argument the window
        /// follows the flag: enabled opens it, disabled closes it.
        /// </summary>
        internal void ToggleWebcam(object obj) {
            bool forceCommand = (obj != null);
            if ((!IsWebcamEnabled && !forceCommand) || (IsWebcamEnabled && forceCommand)) {
                AbstractApplication.Log?.Info("Start Webcam");
                if (!forceCommand) {
                    IsWebcamEnabled = true;
                }

                InitializeWebcam();
                ShowWebcamWindow();
            }
            else {
                AbstractApplication.Log?.Info("Stop Webcam");
                if (!forceCommand) {
                    IsWebcamEnabled = false;
                }

                WebcamWindow?.Close();
            }
        }

        /// <summary>
        /// Copies the current IsPlaybackDeviceEnabled value into settings; it does not flip the
        /// flag itself, and CheckForAvailableDevices reads this setting at startup.
        /// </summary>
        private void ToggleRecordFromPlayback(object obj) {
            App.Settings.IsRecordPlayBackEnabled = IsPlaybackDeviceEnabled;
        }

        /// <summary>
        /// Copies the current IsMicrophoneEnabled value into settings for the next start, in the
        /// same way as ToggleRecordFromPlayback.
        /// </summary>
        private void ToggleRecordFromMicrophone(object obj) {
            App.Settings.IsRecordMicrophoneEnabled = IsMicrophoneEnabled;
        }

        public void DeleteCaptureFile(string fullPath = null) {
            // The argument takes precedence: the encoder's input path may still name an earlier
            // recording.
            string file = fullPath ?? EncoderViewModel.EncodingParams?.InputPath;
            // File.Exists returns false for null, so a call with no path and no encoder input does
            // nothing.
            if (!File.Exists(file)) {
                return;
            }

            try {
                AbstractApplication.Log?.Info($"Deleting cache file '{file}'...");
                File.Delete(file);
            }
            catch (Exception e) {
                AbstractApplication.Log.Error($"Could not delete file: {file}", e);
            }
        }

        /// <summary>
        /// Logs the message key and shows its translation in NotificationMessage for delay
        /// milliseconds (5000 by default, 10000 for the folder checks), then clears it. The call
        /// returns without waiting for that time.
        /// </summary>
        private void ShowNotification(string message, int delay = 5000) {
            AbstractApplication.Log.Info(message);
            Task.Factory.StartNew(async () => {
                NotificationMessage = AbstractApplication.Language.GetTranslation(message);
                await Task.Delay(delay);
                NotificationMessage = null;
            });
        }

        /// <summary>
        /// A failed restore of the saved bounds is logged and the window is still shown where WPF
        /// places it.
        /// </summary>
        private void ShowWebcamWindow() {
            if (WebcamWindow != null) {
                try {
                    WindowPersistenceHelper.RestoreBoundsRect(WebcamWindow, App.Settings.WebcamWindowPosition);
                }
                catch (Exception ex) {
                    AbstractApplication.Log?.Error("Failed to restore webcam window to saved location!", ex);
                }

                WebcamWindow.Show();
            }
        }

        private void SaveSelectionRectangle() {
            if (SelectionRectangleWindowViewModel != null) {
                App.Settings.SelectionRectangle = SelectionRectangleWindowViewModel.SelectionRectangle;
            }
        }

        /// <summary>
        /// Only a saved rectangle and an existing selection view model are used. The screen
        /// rectangle has its origin at (0, 0), so the offset equals the clamped location. Example:
        /// a saved rectangle at (100, 200) sized 640x480 sets RectPoint (100, 200), width 640 and
        /// height 480.
        /// </summary>
        private void RestoreSelectionRectangle() {
            Rect? selectionRectangle = App.Settings.SelectionRectangle;
            if (selectionRectangle != null && SelectionRectangleWindowViewModel != null) {
                Rect screenRect = new Rect(SelectedScreenDevice.Rectangle.ToRect().Size);
                // ensure window is not out of bounds (maybe the settings belong to a full hd screen but the recording is started with a small display)
                selectionRectangle = selectionRectangle.Value.EnsureRectInRect(screenRect, true);
                // calculate offset (without offset the rectangle is stuck on the top-left corner)
                Vector offset = selectionRectangle.Value.Location - screenRect.Location;
                SelectionRectangleWindowViewModel.RectPoint = new Point(offset.X, offset.Y);
                SelectionRectangleWindowViewModel.RecordBorderSizeObjectWidth = selectionRectangle.Value.Width;
                SelectionRectangleWindowViewModel.RecordBorderSizeObjectHeight = selectionRectangle.Value.Height;
            }
        }

        /// <summary>
        /// Runs only when mouse click visualization is enabled. The window and its view model are
        /// created once, owned by whichever recording window StartCountDown showed. Show followed
        /// by Hide creates the window's native handle but leaves it invisible; the global hook is
        /// added on each call.
        /// </summary>
        private void InitializeCircleWindow() {
            if (!App.Settings.ShowMouseClickVisualization) {
                return;
            }

            if (CircleWindow == null) {
                CircleWindowViewModel = new CircleWindowViewModel(this);
                CircleWindow = new CircleWindow(this) {
                    Owner = SettingsViewModel.IsShowWidgetSelected ? (Window)MiniCaptureWidgetWindow : HoverSensitiveAreaWindow
                };
            }

            CircleWindowViewModel?.AddGlobalHook();
            CircleWindow.Show();
            Source = PresentationSource.FromVisual(MiniCaptureWidgetWindow);
            CircleWindow.Hide();
        }

        /// <summary>
        /// Removes the global mouse hook and drops both references; the next InitializeCircleWindow
        /// builds a new window and view model.
        /// </summary>
        private void CloseCircleWindow() {
            // Remove the hook for mouse clicks on exit
            CircleWindowViewModel?.RemoveGlobalHook();
            CircleWindow = null;
            CircleWindowViewModel = null;
        }
    }
}
