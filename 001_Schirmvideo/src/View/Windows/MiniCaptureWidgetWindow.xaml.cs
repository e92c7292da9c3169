/*
 * Displays the mini capture widget as an AlvaTecWindow wired to App.HotkeyManager. The window
 * stays invisible until Loaded; it then becomes visible and reports its DPI scale to
 * MiniCaptureWidgetWindowViewModel. Its Left and Top follow that view model, and later DPI changes
 * are forwarded to it. Hotkeys for recording, the widget and the webcam are registered in
 * InitHotkeys.
 */
namespace Schirmvideo.View.Windows
{
    using AlvaTec.Models;
    using Microsoft.Win32;
    using Schirmvideo.Model;
    using Schirmvideo.View.Controls;
    using Schirmvideo.ViewModel.ViewModels;
    using System.Windows;

    /// <summary>
    /// Interaction logic for MiniCaptureWidgetWindow.xaml
    /// </summary>
    public partial class MiniCaptureWidgetWindow : AlvaTecWindow
    {
        private readonly MainViewModel _mainViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="MiniCaptureWidgetWindow"/> class.
        /// </summary>
        public MiniCaptureWidgetWindow(MainViewModel mainViewModel) : base(App.HotkeyManager)
        {
            DataContext = mainViewModel;
            _mainViewModel = mainViewModel;

            // The window stays fully transparent from construction until the Loaded handler sets
            // Opacity to 1.
            Opacity = 0;

            DpiChanged += MiniCaptureWidgetWindow_DpiChanged;

            Loaded += (b, e) =>
            {
                Opacity = 1;

                // FromVisual returns null when the window is not connected to a presentation
                // source; in that case the initial DPI report is skipped and only DpiChanged
                // updates the scale.
                var source = PresentationSource.FromVisual(this);

                if (source != null)
                {
                    var dpiScaleX = source.CompositionTarget.TransformToDevice.M11;
                    var dpiScaleY = source.CompositionTarget.TransformToDevice.M22;

                    _mainViewModel.MiniCaptureWidgetWindowViewModel.UpdateDpi(new DpiScale(dpiScaleX, dpiScaleY));
                }
            };

            _mainViewModel.MiniCaptureWidgetWindowViewModel.PropertyChanged += MiniCaptureWidgetWindowViewModel_PropertyChanged;

            InitializeComponent();
        }

        /// <summary>
        /// The handlers call App.MainViewModel rather than the injected _mainViewModel.
        /// StartStopRecording maps only to StopRecording, while ToggleRecording switches recording
        /// in both directions.
        /// </summary>
        protected override void InitHotkeys()
        {
            AddHotkeyEvent(HotkeyType.ToggleRecording, new(() => { App.MainViewModel.ToggleRecording(null); }));
            AddHotkeyEvent(HotkeyType.StartStopRecording, new(() => { App.MainViewModel.StopRecording(null); }));
            AddHotkeyEvent(HotkeyType.ToggleMiniCaptureWidget, new(() => { App.MainViewModel.ToggleMiniCaptureWidgetWindow(null); }));
            AddHotkeyEvent(HotkeyType.ToggleWebcam, new(() => { App.MainViewModel.ToggleWebcam(null); }));
        }

        /// <summary>
        /// Exact string matching on Left and Top; the view model must raise these names for the
        /// window to move.
        /// </summary>
        private void MiniCaptureWidgetWindowViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Left"))
            {
                Left = _mainViewModel.MiniCaptureWidgetWindowViewModel.Left;
            }

            if (e.PropertyName.Equals("Top"))
            {
                Top = _mainViewModel.MiniCaptureWidgetWindowViewModel.Top;
            }
        }

        private void MiniCaptureWidgetWindow_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            _mainViewModel.MiniCaptureWidgetWindowViewModel.UpdateDpi(e.NewDpi);
        }
    }
}
