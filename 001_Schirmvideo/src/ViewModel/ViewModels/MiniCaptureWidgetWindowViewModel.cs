/*
 * Places and sizes a small capture widget window in DPI-independent units, and keeps its bindings
 * current when the display scale changes.
 */
using System.Windows;
using AbDefault;

namespace Schirmvideo.ViewModel.ViewModels;

public class MiniCaptureWidgetWindowViewModel : DpiScaledViewModel
{
    public System.Windows.DpiScale DpiScale
    {
        get { return _dpiScale; }
        set
        {
            // Left, Top and the scaled sizes are computed from the scale, so each is re-announced
            // along with it.
            _dpiScale = value;
            InvokePropertyChanged("DpiScale");
            InvokePropertyChanged("ScaledWindowWidth");
            InvokePropertyChanged("ScaledWindowHeight");
            InvokePropertyChanged("Left");
            InvokePropertyChanged("Top");
        }
    }

    public double Left
    {
        // Centres the widget over Rect: _left 200, width 1000, scale 1.25 and widget 521 give 160
        // + 400 - 260.5 = 299.5.
        get { return _left / DpiScale.DpiScaleX + Rect.Width / 2 / DpiScale.DpiScaleX - WindowWidth / 2; }
        set { SetProperty(ref _left, value); }
    }

    public MiniCaptureWidgetWindowViewModel(MainViewModel mainViewModel) : base(mainViewModel)
    {
        WindowWidth = 521;
        WindowHeight = 105;

        AbstractApplication.Log.Info("MiniCaptureWidgetWindow position: Left:"
                                     + Left.ToString() + ", " + "Top: " + Top.ToString());

        AbstractApplication.Log.Info("MiniCaptureWidgetWindow Window:"
                                     + ScaledWindowWidth.ToString() + "x" + ScaledWindowHeight.ToString()
                                     + " Screen:"
                                     + WindowWidth.ToString() + "x" + WindowHeight.ToString());
    }


}
