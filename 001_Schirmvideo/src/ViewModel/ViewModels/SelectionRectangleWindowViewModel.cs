/*
 * Holds a selection rectangle's position and size in unscaled units, plus display flags for the
 * overlay window, and exposes DPI-multiplied copies of position and size for rendering. Each
 * setter raises change notification for its raw property and for the scaled property derived from
 * it, so bindings to either stay in step. Assigning DpiScale re-notifies every scaled value and
 * Left and Top. A command hands the Border it receives to the main view model to set the capture
 * area.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AbCommons.Commands;
using AbDefault;

namespace Schirmvideo.ViewModel.ViewModels
{
    public class SelectionRectangleWindowViewModel : DpiScaledViewModel
    {
        /// <summary>
        /// With the default 300 by 300 size, the initial selection spans from (200, 200) to (500,
        /// 500) in unscaled units.
        /// </summary>
        private Point _rectPoint = new Point(200, 200);

        private double _recordBorderSizeObjectWidth = 300;
        private double _recordBorderSizeObjectHeight = 300;
        private bool _showInstructions = true;
        private bool _showSelectionFill = true;
        private double _dimOverlayOpacity = 0.7; // Default 70% opacity for dim overlay
        private bool _isRecordingIndicator = false;



        /// <summary>
        /// The constructor wires the command and logs the window position and both window sizes as
        /// they read at construction time.
        /// </summary>
        public SelectionRectangleWindowViewModel(MainViewModel mainViewModel) : base(mainViewModel)
        {
            // The field already starts true, so this assignment only raises a change notification.
            ShowInstructions = true;

            SetSelectedRectangleCommand = new RelayCommand(SetSelectedRectangle);

            // Debug: Log positioning information
            AbstractApplication.Log.Info($"SelectionRectangleWindow position: Left: {this.Left}, Top: {this.Top}");
            AbstractApplication.Log.Info($"SelectionRectangleWindow ScaledScreen: {ScaledWindowWidth}x{ScaledWindowHeight} Screen: {WindowWidth}x{WindowHeight}");
        }

        /// <summary>
        /// No equality check: every assignment, even of the same scale, raises all eight
        /// notifications, including those for Left and Top.
        /// </summary>
        public DpiScale DpiScale
        {
            // _dpiScale is read by every Scaled property below, so they all follow whatever scale
            // was last assigned.
            get => _dpiScale;
            set
            {
                _dpiScale = value;
                InvokePropertyChanged(nameof(DpiScale));
                InvokePropertyChanged(nameof(ScaledWindowWidth));
                InvokePropertyChanged(nameof(ScaledWindowHeight));
                InvokePropertyChanged(nameof(ScaledRecordBorderSizeObjectWidth));
                InvokePropertyChanged(nameof(ScaledRecordBorderSizeObjectHeight));
                InvokePropertyChanged(nameof(ScaledRectPoint));
                InvokePropertyChanged(nameof(Left));
                InvokePropertyChanged(nameof(Top));
            }
        }

        /// <summary>
        /// Changing the width also notifies ScaledRecordBorderSizeObjectWidth, because that value
        /// is computed from this one on each read.
        /// </summary>
        public double RecordBorderSizeObjectWidth
        {
            get => _recordBorderSizeObjectWidth;
            set
            {
                _recordBorderSizeObjectWidth = value;
                InvokePropertyChanged(nameof(RecordBorderSizeObjectWidth));
                InvokePropertyChanged(nameof(ScaledRecordBorderSizeObjectWidth));
            }
        }

        /// <summary>
        /// Same pattern as the width: the scaled height is re-announced with every change.
        /// </summary>
        public double RecordBorderSizeObjectHeight
        {
            get => _recordBorderSizeObjectHeight;
            set
            {
                _recordBorderSizeObjectHeight = value;
                InvokePropertyChanged(nameof(RecordBorderSizeObjectHeight));
                InvokePropertyChanged(nameof(ScaledRecordBorderSizeObjectHeight));
            }
        }

        /// <summary>
        /// Point is a struct, so changing X or Y alone means assigning a whole new point here; that
        /// assignment is what raises both notifications.
        /// </summary>
        public Point RectPoint
        {
            get => _rectPoint;
            set
            {
                _rectPoint = value;
                InvokePropertyChanged(nameof(RectPoint));
                InvokePropertyChanged(nameof(ScaledRectPoint));
            }
        }

        // Exposes the complete selection rectangle
        public Rect SelectionRectangle => new Rect(RectPoint, new Size(RecordBorderSizeObjectWidth, RecordBorderSizeObjectHeight));

        public bool ShowInstructions
        {
            get => _showInstructions;
            set
            {
                _showInstructions = value;
                InvokePropertyChanged(nameof(ShowInstructions));
            }
        }

        public bool ShowSelectionFill
        {
            get => _showSelectionFill;
            set
            {
                _showSelectionFill = value;
                InvokePropertyChanged(nameof(ShowSelectionFill));
            }
        }

        public double DimOverlayOpacity
        {
            get => _dimOverlayOpacity;
            set
            {
                _dimOverlayOpacity = value;
                InvokePropertyChanged(nameof(DimOverlayOpacity));
            }
        }

        public bool IsRecordingIndicator
        {
            get => _isRecordingIndicator;
            set
            {
                _isRecordingIndicator = value;
                InvokePropertyChanged(nameof(IsRecordingIndicator));
            }
        }

        public ICommand SetSelectedRectangleCommand { get; set; }

        // Scaled coordinates for WPF visual rendering
        public Point ScaledRectPoint => new(RectPoint.X * DpiScale.DpiScaleX, RectPoint.Y * DpiScale.DpiScaleY);
        /// <summary>
        /// Scaled values are computed on each read, e.g. a height of 300 at DpiScaleY 1.5 gives
        /// 450, and RectPoint (200, 200) at scale 1.25 gives ScaledRectPoint (250, 250).
        /// </summary>
        public double ScaledRecordBorderSizeObjectHeight => RecordBorderSizeObjectHeight * DpiScale.DpiScaleY;
        public double ScaledRecordBorderSizeObjectWidth => RecordBorderSizeObjectWidth * DpiScale.DpiScaleX;

        /// <summary>
        /// The parameter is cast with "as", so anything other than a Border, including null,
        /// reaches SetCapturingAreaForRectangleSelection as null.
        /// </summary>
        private void SetSelectedRectangle(object? obj)
        {
            var border = obj as Border;
            _mainViewModel.SetCapturingAreaForRectangleSelection(border);
        }
    }
}
