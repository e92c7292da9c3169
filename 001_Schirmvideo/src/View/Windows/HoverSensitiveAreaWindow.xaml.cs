/*
 * Shows a narrow window at the mini capture widget's stored position; when the mouse enters it,
 * the widget's toggle command is executed. Its width is taken once from
 * MiniCaptureWidgetWindowViewModel.WindowWidth. Its Left and Top follow that view model's change
 * notifications. DPI changes are sent to the same view model that the widget window itself
 * updates.
 */
namespace Schirmvideo.View.Windows
{
    using Schirmvideo.ViewModel.ViewModels;
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using Win32Api;

    /// <summary>
    /// Interaction logic for HoverSensitiveAreaWindow.xaml
    /// </summary>
    public partial class HoverSensitiveAreaWindow
    {
        private readonly MainViewModel _mainViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="HoverSensitiveAreaWindow"/> class.
        /// </summary>
        public HoverSensitiveAreaWindow(MainViewModel mainViewModel)
        {
            // Manual placement makes the window use the Top and Left set below instead of a
            // computed startup location.
            WindowStartupLocation = WindowStartupLocation.Manual;

            DataContext = mainViewModel;
            _mainViewModel = mainViewModel;

            _mainViewModel.MiniCaptureWidgetWindowViewModel.PropertyChanged += MiniCaptureWidgetWindowViewModel_PropertyChanged;

            // Setting Width, MinWidth and MaxWidth to the same value fixes the horizontal size.
            // The value is read once here, so a later change to WindowWidth does not resize this
            // window.
            Width = _mainViewModel.MiniCaptureWidgetWindowViewModel.WindowWidth;
            MinWidth = _mainViewModel.MiniCaptureWidgetWindowViewModel.WindowWidth;
            MaxWidth = _mainViewModel.MiniCaptureWidgetWindowViewModel.WindowWidth;

            Top = _mainViewModel.MiniCaptureWidgetWindowViewModel.Top;
            Left = _mainViewModel.MiniCaptureWidgetWindowViewModel.Left;

            DpiChanged += HoverSensitiveAreaWindow_DpiChanged;

            InitializeComponent();
        }

        /// <summary>
        /// Uses the same exact-string match on Left and Top as the widget window, so both windows
        /// move with the same stored position.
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

        private void HoverSensitiveAreaWindow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Brings the widget back; the toggle closes this window.
            _mainViewModel.ToggleMiniCaptureWidgetWindowCommand.Execute(null);
        }

        /// <summary>
        /// This window reports into the widget's view model, so a DPI change on whichever of the
        /// two windows is open updates the same scale.
        /// </summary>
        private void HoverSensitiveAreaWindow_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            _mainViewModel.MiniCaptureWidgetWindowViewModel.UpdateDpi(e.NewDpi);
        }
    }
}
