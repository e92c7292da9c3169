/*
 * Lets the user drag and resize a capture rectangle on a canvas, keeping its geometry in
 * SelectionRectangleWindowViewModel. A mouse press classifies the point with GetHitType. Later
 * moves apply the mouse delta according to that class, clamp the rectangle to the scaled window
 * and the origin, and keep a 250 minimum. They then write width, height, RectPoint and
 * OffsetOfSelectionArea. View model changes flow back into Left, Top and the layout of eight
 * corner bars that a storyboard can blink. Return and Escape go to the main view model unless the
 * recording indicator is on.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Schirmvideo.ViewModel.ViewModels;
using System.Windows.Interop;
using Schirmvideo.Win32Api;

namespace Schirmvideo.View.Windows;

/// <summary>
/// Interaktionslogik für SelectionRectangleWindow.xaml
/// </summary>
public partial class SelectionRectangleWindow : Window
{
    /// <summary>
    /// Shared state: its SelectionRectangleWindowViewModel holds the rectangle size, RectPoint, DPI
    /// and scaled window size that the handlers below read and write.
    /// </summary>
    private readonly MainViewModel _mainViewModel;
    
    #region constructor

    public SelectionRectangleWindow(MainViewModel mainViewModel)
    {
        // The same view model is the DataContext, so the XAML bindings and these handlers work on
        // one state.
        DataContext = mainViewModel;
        _mainViewModel = mainViewModel;
        // DPI is read on Loaded, once the window has a presentation source; before that FromVisual
        // gives null. M11 and M22 are the device scale factors, for example 1.25 on a 120 DPI
        // display, and DpiChanged keeps them current afterwards.
        Loaded += (_, _) =>
        {
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null)
            {
                double dpiX = source.CompositionTarget.TransformToDevice.M11;
                double dpiY = source.CompositionTarget.TransformToDevice.M22;
                _mainViewModel.SelectionRectangleWindowViewModel.UpdateDpi(new DpiScale(dpiX, dpiY));
            }
        };
            
        // PreviewKeyDown tunnels, so this handler sees keys before any child element does.
        PreviewKeyDown += HandleKeyDown;
        DpiChanged += SelectionRectangleWindow_DpiChanged;
        // Subscribed before InitializeComponent, so a notification raised while the XAML loads can
        // arrive before the named corner elements exist; UpdateRecordingCornerLayout returns early
        // in that case.
        _mainViewModel.SelectionRectangleWindowViewModel.PropertyChanged += SelectionRectangleWindowViewModel_PropertyChanged;
        InitializeComponent();
        // Runs once after InitializeComponent so the corner bars match the initial rectangle size
        // before any property change arrives.
        UpdateRecordingCornerLayout();

        // The native window is created here, before it is shown, so the extended style saved is
        // its real one (layered for the transparency) and reusing the window restores it.
        Hwnd = new WindowInteropHelper(this).EnsureHandle();
        ExtendedStyle = User32.GetWindowLong(Hwnd, (int)WindowLong.GWL_EXSTYLE);
    }
    #endregion

    #region setter

    /// <summary>
    /// RectPoint is replaced as a whole because Point is a value type; to move one axis, callers
    /// pass the current value of the other coordinate.
    /// </summary>
    private void SetRectPoint(double x, double y)
    {
        _mainViewModel.SelectionRectangleWindowViewModel.RectPoint = new Point(x,y);
    }
    #endregion
    
    #region event handler

    /// <summary>
    /// Keeps the view model's scale current when the window moves to a monitor with another DPI.
    /// </summary>
    private void SelectionRectangleWindow_DpiChanged(object sender, DpiChangedEventArgs e)
    {
        _mainViewModel.SelectionRectangleWindowViewModel.UpdateDpi(e.NewDpi);
    }

    /// <summary>
    /// Both values are set once in the constructor and never change; they are public so code
    /// outside the window can reach the native handle and the extended style captured there.
    /// </summary>
    public readonly int ExtendedStyle;
    public readonly System.IntPtr Hwnd;

    /// <summary>
    /// Left and Top move the window itself. A change of size, RectPoint or the recording indicator
    /// lays the corner bars out again, so they stay on the rectangle's corners.
    /// </summary>
    private void SelectionRectangleWindowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName.Equals(nameof(SelectionRectangleWindowViewModel.Left)))
        {
            Left = _mainViewModel.SelectionRectangleWindowViewModel.Left;
        }

        if (e.PropertyName.Equals(nameof(SelectionRectangleWindowViewModel.Top)))
        {
            Top = _mainViewModel.SelectionRectangleWindowViewModel.Top;
        }

        if (e.PropertyName == nameof(SelectionRectangleWindowViewModel.RecordBorderSizeObjectWidth) ||
            e.PropertyName == nameof(SelectionRectangleWindowViewModel.RecordBorderSizeObjectHeight) ||
            e.PropertyName == nameof(SelectionRectangleWindowViewModel.RectPoint) ||
            e.PropertyName == nameof(SelectionRectangleWindowViewModel.IsRecordingIndicator))
        {
            UpdateRecordingCornerLayout();
        }
    }

    /// <summary>
    /// Each corner is drawn as two bars 3 units thick, with arms reaching 32 units along the edges.
    /// </summary>
    private const double RecordingCornerArmLength = 32;
    private const double RecordingCornerThickness = 3;

    /// <summary>
    /// Places the eight bars just outside the rectangle: top and left bars start at -t, and right
    /// and bottom bars start at width or height, so the rectangle itself stays uncovered. With
    /// width 400, the top right horizontal bar spans 368 to 403 and its vertical bar spans 400 to
    /// 403. Lengths are arm + t, so each pair meets in a square corner.
    /// </summary>
    private void UpdateRecordingCornerLayout()
    {
        // Null until InitializeComponent has created the named elements.
        if (RecordingCornerMarkers == null)
            return;

        double width = _mainViewModel.SelectionRectangleWindowViewModel.RecordBorderSizeObjectWidth;
        double height = _mainViewModel.SelectionRectangleWindowViewModel.RecordBorderSizeObjectHeight;
        double arm = RecordingCornerArmLength;
        double t = RecordingCornerThickness;

        Canvas.SetLeft(CornerTopLeftHorizontal, -t);
        Canvas.SetTop(CornerTopLeftHorizontal, -t);
        CornerTopLeftHorizontal.Width = arm + t;
        CornerTopLeftHorizontal.Height = t;

        Canvas.SetLeft(CornerTopLeftVertical, -t);
        Canvas.SetTop(CornerTopLeftVertical, -t);
        CornerTopLeftVertical.Width = t;
        CornerTopLeftVertical.Height = arm + t;

        Canvas.SetLeft(CornerTopRightHorizontal, width - arm);
        Canvas.SetTop(CornerTopRightHorizontal, -t);
        CornerTopRightHorizontal.Width = arm + t;
        CornerTopRightHorizontal.Height = t;

        Canvas.SetLeft(CornerTopRightVertical, width);
        Canvas.SetTop(CornerTopRightVertical, -t);
        CornerTopRightVertical.Width = t;
        CornerTopRightVertical.Height = arm + t;

        Canvas.SetLeft(CornerBottomLeftHorizontal, -t);
        Canvas.SetTop(CornerBottomLeftHorizontal, height);
        CornerBottomLeftHorizontal.Width = arm + t;
        CornerBottomLeftHorizontal.Height = t;

        Canvas.SetLeft(CornerBottomLeftVertical, -t);
        Canvas.SetTop(CornerBottomLeftVertical, height - arm);
        CornerBottomLeftVertical.Width = t;
        CornerBottomLeftVertical.Height = arm + t;

        Canvas.SetLeft(CornerBottomRightHorizontal, width - arm);
        Canvas.SetTop(CornerBottomRightHorizontal, height);
        CornerBottomRightHorizontal.Width = arm + t;
        CornerBottomRightHorizontal.Height = t;

        Canvas.SetLeft(CornerBottomRightVertical, width);
        Canvas.SetTop(CornerBottomRightVertical, height - arm);
        CornerBottomRightVertical.Width = t;
        CornerBottomRightVertical.Height = arm + t;
    }

    private void HandleKeyDown(object sender, KeyEventArgs e)
    {
        // While recording, the method returns before e.Handled is set, so keys pass on to other
        // handlers.
        if (_mainViewModel.SelectionRectangleWindowViewModel.IsRecordingIndicator)
            return;

        if (e.Key == Key.Escape)
            _mainViewModel.UnreadyRectangleSelection();
        else if (e.Key == Key.Return)
        {
            _mainViewModel.SetCapturingAreaForRectangleSelection(RecordBorderSizeObject);
        }
        // Set for every key when not recording, so keys other than Escape and Return are swallowed
        // as well.
        e.Handled = true;
    }
    /// <summary>
    /// Gets the DragStatus of the Mouse on the Rectangle
    /// </summary>
    private HitType GetHitType(Point point)
    {
        // Position comes from the element's canvas coordinates and size from the view model; a
        // point outside these bounds, even by a fraction, gives None.
        double left = Canvas.GetLeft(RecordBorderSizeObject);
        double top = Canvas.GetTop(RecordBorderSizeObject);
        double right = left + _mainViewModel.SelectionRectangleWindowViewModel.RecordBorderSizeObjectWidth;
        double bottom = top + _mainViewModel.SelectionRectangleWindowViewModel.RecordBorderSizeObjectHeight;

        if (point.X < left) return HitType.None;
        if (point.X > right) return HitType.None;
        if (point.Y < top) return HitType.None;
        if (point.Y > bottom) return HitType.None;

        // A 10-unit band inside each edge marks a handle. The left or right band is tested first,
        // so where two bands overlap the corner wins over the edge. With the rectangle at 0,0
        // sized 400 by 300, the point (5, 295) lies 5 from the left and 5 from the bottom and
        // gives LL, while (200, 5) gives T.
        if (point.X - left < 10)
        {
            if (point.Y - top < 10) return HitType.UL;
            if (bottom - point.Y < 10) return HitType.LL;
            return HitType.L;
        }
        else if (right - point.X < 10)
        {
            if (point.Y - top < 10) return HitType.UR;
            if (bottom - point.Y < 10) return HitType.LR;
            return HitType.R;
        }
        else
        {
            if (point.Y - top < 10) return HitType.T;
            if (bottom - point.Y < 10) return HitType.B;
            return HitType.Body;
        }
    }
    /// <summary>
    /// changes the mouse cursor used based on the DragStatus of the mouse
    /// </summary>
    private void SetMouseCursor()
    {
        // Choose the Cursor to dispaly.
        Cursor newCursor = Cursors.Arrow;
        // Corners on the same diagonal share a diagonal sizing cursor, opposite edges share a
        // two-way cursor, and the body gets the move cursor.
        switch (_mouseHitType)
        {
            case HitType.None:
                newCursor = Cursors.Arrow;
                break;
            case HitType.Body:
                newCursor = Cursors.ScrollAll;
                break;
            case HitType.UL:
            case HitType.LR:
                newCursor = Cursors.SizeNWSE;
                break;
            case HitType.LL:
            case HitType.UR:
                newCursor = Cursors.SizeNESW;
                break;
            case HitType.T:
            case HitType.B:
                newCursor = Cursors.SizeNS;
                break;
            case HitType.L:
            case HitType.R:
                newCursor = Cursors.SizeWE;
                break;
        }

        if (Cursor != newCursor)
            Cursor = newCursor;
    }
    
    private void RecordCanvas_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // See what cursor we should display.
        _mouseHitType = GetHitType(Mouse.GetPosition(RecordCanvas));
        SetMouseCursor();

        // See if we should start a resize.
        if (_mouseHitType == HitType.None) return;
        // A press outside the rectangle has returned above without starting a drag or capturing
        // the mouse; otherwise the press point becomes the reference for the first move delta.
        _lastPoint = Mouse.GetPosition(RecordCanvas);
        _dragInProgress = true;
        // Captured, so the release ends the drag wherever it happens.
        RecordCanvas.CaptureMouse();
    }

    private void RecordCanvas_MouseMove(object sender, MouseEventArgs e)
    {
        // Without a drag, moving only updates the cursor. During a drag, the hit type stays as set
        // on the press, so a body drag keeps moving the rectangle even after the pointer leaves
        // the body.
        if (!_dragInProgress)
        {
            // Just set the cursor.
            _mouseHitType = GetHitType(Mouse.GetPosition(RecordCanvas));
            SetMouseCursor();
        }
        else
        {
            // See how much the mouse has moved.
            Point point = Mouse.GetPosition(RecordCanvas);
            // Delta since the last applied step, in canvas units.
            double offsetX = point.X - _lastPoint.X;
            double offsetY = point.Y - _lastPoint.Y;

            // Get the rectangle's current position and resize values.
            double rectLeft = Canvas.GetLeft(RecordBorderSizeObject);
            double rectTop = Canvas.GetTop(RecordBorderSizeObject);
            // Size comes from the view model and position from the canvas element, the same
            // sources GetHitType uses.
            double rectWidth = _mainViewModel.SelectionRectangleWindowViewModel.RecordBorderSizeObjectWidth;
            double rectHeight = _mainViewModel.SelectionRectangleWindowViewModel.RecordBorderSizeObjectHeight;
            /*
             * fix the bug that the rectangle gets bigger than the screen resolution
             */
            if (rectWidth > _mainViewModel.SelectionRectangleWindowViewModel.ScaledWindowWidth)
                rectWidth = _mainViewModel.SelectionRectangleWindowViewModel.ScaledWindowWidth;

            // Size is capped to the scaled window first, so the shift below never has to place a
            // rectangle larger than the window.
            if (rectHeight > _mainViewModel.SelectionRectangleWindowViewModel.ScaledWindowHeight)
                rectHeight = _mainViewModel.SelectionRectangleWindowViewModel.ScaledWindowHeight;
            /*
             * fix the bug that one corner is beyond the screen resolution
             */
            if (rectLeft+rectWidth >= _mainViewModel.SelectionRectangleWindowViewModel.ScaledWindowWidth)
                rectLeft = rectLeft-(rectLeft+rectWidth-_mainViewModel.SelectionRectangleWindowViewModel.ScaledWindowWidth);
            // A rectangle whose far edge reaches the window edge is shifted back by its overshoot.
            // With a scaled width of 1920, a left of 1800 and a width of 200 end at 2000, so left
            // becomes 1720. Top is handled the same way.
            if (rectTop+rectHeight >= _mainViewModel.SelectionRectangleWindowViewModel.ScaledWindowHeight)
                rectTop = rectTop-(rectTop + rectHeight- _mainViewModel.SelectionRectangleWindowViewModel.ScaledWindowHeight);
            
            // Update the rectangle.
            switch (_mouseHitType)
            {
                // Left or top handles move that edge and change the size by the opposite amount,
                // so the far edge stays put; right or bottom handles change only the size. Example
                // for L: an offset of -30 on left 10 and width 410 gives left -20 and width 440.
                case HitType.Body:
                    rectLeft += offsetX;
                    rectTop += offsetY;
                    break;
                case HitType.UL:
                    rectLeft += offsetX;
                    rectTop += offsetY;
                    rectWidth -= offsetX;
                    rectHeight -= offsetY;
                    break;
                case HitType.UR:
                    rectTop += offsetY;
                    rectWidth += offsetX;
                    rectHeight -= offsetY;
                    break;
                case HitType.LR:
                    rectWidth += offsetX;
                    rectHeight += offsetY;
                    break;
                case HitType.LL:
                    rectLeft += offsetX;
                    rectWidth -= offsetX;
                    rectHeight += offsetY;
                    break;
                case HitType.L:
                    rectLeft += offsetX;
                    rectWidth -= offsetX;
                    break;
                case HitType.R:
                    rectWidth += offsetX;
                    break;
                case HitType.B:
                    rectHeight += offsetY;
                    break;
                case HitType.T:
                    rectTop += offsetY;
                    rectHeight -= offsetY;
                    break;
            }
            // don't let the value (x0,y0) go into negative; a left or top handle dragged past 0
            // gives the overshoot back from the size, so the opposite edge stays where it is.
            if (rectLeft <= 0)
            {
                // Continuing the example, left -20 gives width 420 and left 0, so the right edge
                // stays at 420. For a body drag only left is reset and the width is kept, so the
                // rectangle stops at the edge.
                if (_mouseHitType is HitType.UL or HitType.LL or HitType.L)
                    rectWidth += rectLeft;
                rectLeft = 0;
            }

            if (rectTop <= 0)
            {
                // Same rule for the top: only handles that move the top edge give the overshoot
                // back from the height.
                if (_mouseHitType is HitType.UL or HitType.UR or HitType.T)
                    rectHeight += rectTop;
                rectTop = 0;
            }

            // Only apply sizes above the minimum width or height.
            if ((rectWidth > 250) || (rectHeight > 250))
            {
                // An axis is written only while its size stays above 250. If only the width
                // qualifies, just left, width and RectPoint.X change and the vertical part of the
                // step is dropped; the reverse holds for height. If both are 250 or less, nothing
                // is written: dragging the right handle of a 300 by 200 rectangle 60 units left
                // gives 240 by 200 and is refused.
                if((rectWidth>250) && (rectHeight<=250))
                {
                    Canvas.SetLeft(RecordBorderSizeObject, rectLeft);
                    _mainViewModel.SelectionRectangleWindowViewModel.RecordBorderSizeObjectWidth = rectWidth;
                    SetRectPoint(rectLeft, _mainViewModel.SelectionRectangleWindowViewModel.RectPoint.Y);
                }
                else if((rectWidth<=250) && (rectHeight>250))
                {
                    Canvas.SetTop(RecordBorderSizeObject, rectTop);
                    _mainViewModel.SelectionRectangleWindowViewModel.RecordBorderSizeObjectHeight = rectHeight;
                    SetRectPoint(_mainViewModel.SelectionRectangleWindowViewModel.RectPoint.X, rectTop);
                }
                else
                {
                    // Both sizes are above 250, so position and size change on both axes.
                    Canvas.SetLeft(RecordBorderSizeObject, rectLeft);
                    _mainViewModel.SelectionRectangleWindowViewModel.RecordBorderSizeObjectWidth = rectWidth;

                    Canvas.SetTop(RecordBorderSizeObject, rectTop);
                    _mainViewModel.SelectionRectangleWindowViewModel.RecordBorderSizeObjectHeight = rectHeight;
                    SetRectPoint(rectLeft,rectTop);
                }
                /*
                 * set offset here for the region
                 */
                _mainViewModel.OffsetOfSelectionArea = _mainViewModel.SelectionRectangleWindowViewModel.RectPoint;
                // Advanced only after an applied step; a refused step keeps the old reference, so
                // its movement is carried into the next delta.
                _lastPoint = point;
            }
        }
    }

    private void RecordCanvas_MouseUp(object sender, MouseButtonEventArgs e)
    {
        // The drag ends on mouse up; the canvas holds the mouse capture during a drag, so this
        // also runs for a release outside it.
        _dragInProgress = false;
        RecordCanvas.ReleaseMouseCapture();
    }
    #endregion

    /// <summary>
    /// Lays the bars out for the current size and shows them fully opaque. Any running instance on
    /// the markers is stopped so Begin starts fresh. isControllable must be true for the later Stop
    /// on the same element to take effect.
    /// </summary>
    public void StartRecordingBorderBlink()
    {
        UpdateRecordingCornerLayout();
        RecordingCornerMarkers.Visibility = Visibility.Visible;
        RecordingCornerMarkers.Opacity = 1;
        Storyboard sb = (Storyboard)FindResource("RecordingBorderBlinkStoryboard");
        sb?.Stop(RecordingCornerMarkers);
        if (sb == null)
            return;

        sb.Begin(RecordingCornerMarkers, isControllable: true);
    }

    /// <summary>
    /// Stops the blink and restores full opacity; the markers stay visible because Visibility is
    /// not changed here.
    /// </summary>
    public void StopRecordingBorderBlink()
    {
        Storyboard? sb = (Storyboard)FindResource("RecordingBorderBlinkStoryboard");
        sb?.Stop(RecordingCornerMarkers);
        RecordingCornerMarkers.Opacity = 1;
    }


    #region DragStatus

    // See whether this rectangle has been selected.
    private bool _dragInProgress;

    // The point where the mouse went down.
    Point _lastPoint;

    // The old DragStatus of the mouse
    private HitType _mouseHitType;

    // The different DragStatee the mouse can be in
    private enum HitType
        {
            /// <summary>
            /// GetHitType returns None outside the rectangle and Body inside the 10-unit bands; the
            /// other values name the band or corner it finds.
            /// </summary>
            None, Body, UL, UR, LR, LL, L, R, T, B
        };

    #endregion
    }
