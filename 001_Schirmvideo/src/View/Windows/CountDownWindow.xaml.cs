/*
 * Shows a countdown window and starts recording through the main view model when it closes, unless
 * RecordingStopped has been set first. Once loaded, it reports its DPI scale to
 * CountDownWindowViewModel, shows App.Settings.CountdownDuration down to 1, one number per second,
 * then clears the text and closes itself. Closing the window is what triggers StartRecording in
 * OnClosed. While the window is open, it follows the view model's Left and Top, and it forwards
 * DPI changes to the same view model.
 */
namespace Schirmvideo.View.Windows
{
    using AbDefault;
    using Schirmvideo.ViewModel.ViewModels;
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Interop;
    using Win32Api;

    /// <summary>
    /// Shows the countdown until the recording will start.
    /// </summary>
    public partial class CountDownWindow
    {
        /// <summary>
        /// The same view model that is set as DataContext; the position, DPI and recording calls
        /// all go through it.
        /// </summary>
        private readonly MainViewModel _mainViewModel;

        /// <summary>
        /// Gets or sets whether the recording has been stopped. Then the recording shouldn't start any longer.
        /// </summary>
        public bool RecordingStopped { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CountDownWindow"/> class.
        /// </summary>
        public CountDownWindow(MainViewModel mainViewModel)
        {
            DataContext = mainViewModel;
            _mainViewModel = mainViewModel;
            _mainViewModel.CountDownWindowViewModel.PropertyChanged += CountDownWindowViewModel_PropertyChanged;

            DpiChanged += CountDownWindow_DpiChanged;

            // The handler is async, so each one-second wait returns control to the UI thread. With
            // a duration of 3 it shows 3, 2 and 1, then closes about 3 s after load; with 0 or
            // less the loop does not run and the window closes at once, which still starts
            // recording.
            Loaded += async (b, e) =>
            {
                var source = PresentationSource.FromVisual(this);

                if (source != null)
                {
                    // M11 and M22 are the horizontal and vertical factors from device-independent
                    // units to pixels, for example 1.5 at 150 % scaling.
                    var dpiScaleX = source.CompositionTarget.TransformToDevice.M11;
                    var dpiScaleY = source.CompositionTarget.TransformToDevice.M22;

                    _mainViewModel.CountDownWindowViewModel.UpdateDpi(new DpiScale(dpiScaleX, dpiScaleY));
                }

                for (var i = App.Settings.CountdownDuration; i > 0; i--)
                {
                    await SetCountDown(i);
                }

                CountDown.Text = "";

                // Close runs OnClosed, which starts recording here unless RecordingStopped was set
                // in the meantime.
                Close();
            };

            InitializeComponent();
        }

        private void CountDownWindowViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The property names are matched as exact strings, so renaming Left or Top in the view
            // model silently stops the window from following it.
            if (e.PropertyName.Equals("Left"))
            {
                Left = _mainViewModel.CountDownWindowViewModel.Left;
            }

            if (e.PropertyName.Equals("Top"))
            {
                Top = _mainViewModel.CountDownWindowViewModel.Top;
            }
        }

        private void CountDownWindow_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            _mainViewModel.CountDownWindowViewModel.UpdateDpi(e.NewDpi);
        }

        private async Task SetCountDown(int i)
        {
            CountDown.Text = i.ToString();

            await Task.Delay(1000);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The window handle exists only once the source is initialized, which is why the style
            // change is made here rather than in the constructor.
            var hwnd = new WindowInteropHelper(this).Handle;

            var value = User32.GetWindowLong(hwnd, User32.GWL_EXSTYLE);
            // The OR keeps the existing extended style bits and only adds the two given ones.
            User32.SetWindowLong(hwnd, User32.GWL_EXSTYLE, value | 0x00000020 | 0x00000080);
        }

        protected override void OnClosed(EventArgs e)
        {
            AbstractApplication.Log?.Info($"Countdown is closing (Recording stopped: {RecordingStopped})...");

            // Any close, not only the end of the countdown, starts recording unless the flag is
            // already true.
            if (!RecordingStopped)
            {
                _mainViewModel.StartRecording();
            }

            base.OnClosed(e);
        }
    }
}
