/*
 * Keeps this window where a view model says it should be, and tells that view model the window's
 * display scale. The constructor subscribes to the view model's PropertyChanged and to DpiChanged
 * before InitializeComponent runs. On Loaded it reads the first scale from the presentation
 * source's device transform, and later scale changes arrive through DpiChanged.
 * OnSourceInitialized then adds extended styles to the native window once its handle exists.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Schirmvideo.ViewModel.ViewModels;
using Schirmvideo.Win32Api;

namespace Schirmvideo.View.Windows
{
    public partial class CircleWindow : Window
    {
        /// <summary>
        /// Shared with the DataContext; its CircleWindowViewModel supplies the position and
        /// receives the scale.
        /// </summary>
        private readonly MainViewModel _mainViewModel;

        public CircleWindow(MainViewModel mainViewModel)
        {
            DataContext = mainViewModel;
            _mainViewModel = mainViewModel;
            _mainViewModel.CircleWindowViewModel.PropertyChanged += CircleWindowViewModel_PropertyChanged;
            DpiChanged += CircleWindow_DpiChanged;

            Loaded += (b, e) =>
            {
                Opacity = 1;

                PresentationSource source = PresentationSource.FromVisual(this);
                // FromVisual returns null when the window has no presentation source; no scale is
                // reported here then, and only a later DpiChanged updates it.
                if (source != null)
                {
                    // M11 and M22 are the horizontal and vertical device scale factors, for
                    // example 1.5 at 144 DPI against the 96 DPI baseline.
                    double dpiX = source.CompositionTarget.TransformToDevice.M11;
                    double dpiY = source.CompositionTarget.TransformToDevice.M22;
                    _mainViewModel.CircleWindowViewModel.UpdateDpi(new DpiScale(dpiX, dpiY));
                }
            };
            InitializeComponent();
        }

        private void CircleWindowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Copies the changed coordinate from the view model onto the window; any other
            // property name is ignored.
            if (e.PropertyName.Equals("Left"))
            {
                Left = _mainViewModel.CircleWindowViewModel.Left;
            }

            if (e.PropertyName.Equals("Top"))
            {
                Top = _mainViewModel.CircleWindowViewModel.Top;
            }
        }

        private void CircleWindow_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            _mainViewModel.CircleWindowViewModel.UpdateDpi(e.NewDpi);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // WS_EX_TRANSPARENT lets clicks through to the window below, WS_EX_TOOLWINDOW keeps the
            // circle out of Alt+Tab.
            var hwnd = new WindowInteropHelper(this).Handle;
            // Reads the current extended style so the OR below adds flags without clearing the
            // ones already set.
            var value = User32.GetWindowLong(hwnd, User32.GWL_EXSTYLE);
            User32.SetWindowLong(hwnd, User32.GWL_EXSTYLE, value | 0x00000020 | 0x00000080);
        }
    }
}
