/*
 * Prepares a screen recording and positions the windows shown over a screen. CaptureViewModel
 * normalizes the capture rectangle whenever it is assigned. PrepareRecording then creates the temp
 * folder and file path, picks a frame rate, builds a ScreenRecorder and hooks its events. It also
 * attaches the selected microphones and at most one loopback playback device, and recording
 * failures are passed back to MainViewModel. DpiScaledViewModel takes the selected screen's
 * rectangle and exposes position and size divided by the current DPI scale.
 * CountDownWindowViewModel hides Left and Top with versions offset toward the screen centre.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using AbCommons.ViewModels;
using NAudio.CoreAudioApi;
using Schirmvideo.Win32Api;
using Forms = System.Windows.Forms;

namespace Schirmvideo.ViewModel.ViewModels
{
    public class CaptureViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared owner that supplies the temp folder, the audio toggles, the screen list and
        /// failure handling.
        /// </summary>
        private readonly MainViewModel _mainViewModel;
        private Rectangle _captureAreaRectangle;
        public Rectangle CaptureAreaRectangle
        {
            get => _captureAreaRectangle;
            // The stored value is clamped to the virtual screen, then its width and height are
            // rounded down to a multiple of four within 4..4096, so the getter can return
            // something different from what was set.
            set => _captureAreaRectangle = ConvertToMultipleOfFour(value);
        }

        public string CaptureFilePath { get; set; }

        public ScreenRecorder ScreenCaptureJob { get; set; }

        /// <summary>
        /// Frame rate used by the last PrepareRecording call, whether it came from settings or from
        /// the capture area.
        /// </summary>
        public int LastRecordingFrameRate { get; private set; }

        public CaptureViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
        }

        public void PrepareRecording()
        {
            // Normal and Big capture the cursor and Invisible does not; any other enum value
            // leaves it off.
            bool captureMouseCursor = false;
            Model.CursorTypeEnum selectedCursorType = App.Settings.SelectedCursorType;
            switch (selectedCursorType)
            {
                case Model.CursorTypeEnum.Normal:
                case Model.CursorTypeEnum.Big:
                    captureMouseCursor = true;
                    break;
                case Model.CursorTypeEnum.Invisible:
                    captureMouseCursor = false;
                    break;
                default:
                    // Not handled
                    break;
            }

            var outputDir = _mainViewModel.SettingsViewModel.TempFolder;
            // The folder is created when missing and written back to App.Settings before the
            // capture path is built from it.
            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }

            App.Settings.TempFolder = outputDir;
            // GetFullPath makes the capture path absolute before it is logged and handed to the
            // recorder.
            CaptureFilePath = Path.GetFullPath(App.Settings.CreateCaptureFilePath(outputDir));

            AbDefault.AbstractApplication.Log?.Info($"CaptureRectangle: {CaptureAreaRectangle}");
            AbDefault.AbstractApplication.Log?.Info($"OutputScreenCaptureFileName: {CaptureFilePath}");

            // Use the configured frame rate, or pick one from the capture area when set to 0
            int frameRate = App.Settings.RecordingFrameRate > 0
                ? App.Settings.RecordingFrameRate
                : GetFrameRateForCaptureArea(CaptureAreaRectangle);
            LastRecordingFrameRate = frameRate;

            // Video and audio bitrates and the sample rate are fixed here; only the Free purpose
            // gets the translated watermark.
            ScreenCaptureJob = new ScreenRecorder
            {
                CaptureRectangle = CaptureAreaRectangle,
                OutputScreenCaptureFileName = CaptureFilePath,
                CaptureMouseCursor = captureMouseCursor,
                VideoBitrateKbps = 50000,
                FrameRate = frameRate,
                AudioBitrateKbps = 320,
                AudioSamplesPerSecond = 44100,
                ApplyWaterMark = AbDefault.AbstractApplication.AppInformation.Purpose == AbCommons.Models.Purpose.Free,
                WatermarkText = AbDefault.AbstractApplication.Language.GetTranslation("Schirmvideo", "Schirmvideo.WatermarkText"),
            };
            ScreenCaptureJob.ScreenCaptureCommandFinished += ScreenCaptureJob_ScreenCaptureCommandFinished;
            ScreenCaptureJob.OutputError += ScreenCaptureJob_OutputError;

            // Must run after ScreenCaptureJob is assigned, because AddAudioDevices returns early
            // when the job is null.
            AddAudioDevices();
        }

        /// <summary>
        /// Chooses the frame rate from the pixel count. 3840x2160 = 8,294,400 pixels or more gives
        /// 30, and 2560x1440 = 3,686,400 or more gives 45. Anything smaller, such as 1920x1080 =
        /// 2,073,600, gives 60.
        /// </summary>
        private static int GetFrameRateForCaptureArea(System.Drawing.Rectangle captureArea)
        {
            // Widening to long before multiplying keeps the product from overflowing int.
            long pixels = (long)captureArea.Width * captureArea.Height;
            if (pixels >= 3840L * 2160L)
                return 30;
            if (pixels >= 2560L * 1440L)
                return 45;
            return 60;
        }

        private void ScreenCaptureJob_ScreenCaptureCommandFinished(object sender, EventArgs e)
        {
            // Non-null means the command failed.
            var exception = (e as ScreenRecorderCommandFinishedEventArgs)?.Exception;

            if (exception != null)
            {
                AbDefault.AbstractApplication.Log?.Error("Screen capture command finished with error", exception);
                // A failure is logged and handed to MainViewModel, and the success log below is
                // skipped.
                _mainViewModel.HandleRecordingFailure(exception);
                return;
            }

            AbDefault.AbstractApplication.Log?.Info("Screen capture command finished");
        }

        private void ScreenCaptureJob_OutputError(object sender, ScreenRecorderErrorEventArgs e)
        {
            AbDefault.AbstractApplication.Log?.Error($"OutputError: {e.Message}");
        }

        private static Rectangle ConvertToMultipleOfFour(Rectangle rectangle)
        {
            // Clamping runs first so that the rounding acts on the part of the rectangle that lies
            // on screen.
            rectangle = ClampToVirtualScreen(rectangle);

            rectangle.Width = NormalizeDimension(rectangle.Width);
            rectangle.Height = NormalizeDimension(rectangle.Height);
            return rectangle;
        }

        /// <summary>
        /// Intersects the rectangle with the bounding box of all monitors. When the two do not
        /// overlap, the input is returned unchanged rather than as an empty rectangle.
        /// </summary>
        private static Rectangle ClampToVirtualScreen(Rectangle rectangle)
        {
            var virtualScreen = Forms.SystemInformation.VirtualScreen;
            int left = Math.Max(rectangle.Left, virtualScreen.Left);
            int top = Math.Max(rectangle.Top, virtualScreen.Top);
            int right = Math.Min(rectangle.Right, virtualScreen.Right);
            int bottom = Math.Min(rectangle.Bottom, virtualScreen.Bottom);

            if (right <= left || bottom <= top)
                return rectangle;

            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        private static int NormalizeDimension(int value)
        {
            // Rounds toward zero to a multiple of four, then clamps to 4..4096. For example, 1922
            // becomes 1920, 3 becomes 0 and then 4, 5000 becomes 4096, and -5 becomes -4 and is
            // then raised to 4.
            int remainder = value % 4;
            if (remainder != 0)
                value -= remainder;

            if (value < 4)
                value = 4;
            else if (value > 4096)
                value = 4096;

            return value;
        }

        private void AddAudioDevices()
        {
            // Nothing is attached when both audio toggles are off or no recorder has been
            // prepared.
            if ((!_mainViewModel.IsMicrophoneEnabled && !_mainViewModel.IsPlaybackDeviceEnabled) ||
                ScreenCaptureJob == null)
                return;

            // Each selected capture device becomes a microphone input. Render devices are skipped
            // in this loop and handled by ResolveLoopbackDevice.
            foreach (var audioDevice in App.AudioDeviceManager.AvailableAudioDevices.Where(x => x.IsSelected))
            {
                if (_mainViewModel.IsMicrophoneEnabled && audioDevice.Category == DataFlow.Capture)
                {
                    ScreenCaptureJob.MicrophoneDeviceIds.Add(audioDevice.AudioDevice.ID);
                    AbDefault.AbstractApplication.Log.Info($"Record from microphone: {audioDevice.Name}");
                }
            }

            // One playback target per recording: resolve exactly one loopback device.
            if (_mainViewModel.IsPlaybackDeviceEnabled)
            {
                AudioDeviceModel loopback = ResolveLoopbackDevice();
                // With no selected render device, PlaybackDeviceId is left untouched.
                if (loopback != null)
                {
                    ScreenCaptureJob.PlaybackDeviceId = loopback.AudioDevice.ID;
                    AbDefault.AbstractApplication.Log.Info(
                        $"Record from playback device (loopback): {loopback.Name}");
                }
            }
        }

        /// <summary>
        /// Picks the single playback endpoint to loop into the recording: the default output when
        /// selected, otherwise the first selected render device. Null when no selected output device
        /// is available.
        /// </summary>
        private static AudioDeviceModel ResolveLoopbackDevice()
        {
            // Filtering on IsSelected means an unselected render device is never chosen, even when
            // it is the system default.
            var renderDevices = App.AudioDeviceManager.AvailableAudioDevices
                .Where(x => x.Category == DataFlow.Render && x.IsSelected)
                .ToList();

            if (renderDevices.Count == 0)
                return null;

            try
            {
                // The enumerator and the endpoint are both disposed at the end of the try block,
                // and matching is done by endpoint ID.
                using var enumerator = new MMDeviceEnumerator();
                using var defaultDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                var defaultModel = renderDevices.FirstOrDefault(x => x.AudioDevice.ID == defaultDevice.ID);
                if (defaultModel != null)
                    return defaultModel;
            }
            catch (Exception ex)
            {
                // Any failure while querying the default endpoint falls through to the first
                // selected render device in list order.
                AbDefault.AbstractApplication.Log?.Warn("Could not resolve default playback device for loopback", ex);
            }

            return renderDevices[0];
        }
    }

    /// <summary>
    /// Base for windows placed over one screen. It stores raw screen coordinates and exposes
    /// position and size divided by the current DpiScale.
    /// </summary>
    public class DpiScaledViewModel : BaseViewModel
    {
        protected readonly MainViewModel _mainViewModel;
        /// <summary>
        /// Rectangle of the chosen screen, captured once in the constructor and reused by
        /// UpdateDpi.
        /// </summary>
        protected readonly Rectangle Rect;
        protected double _left;
        protected double _top;

        protected System.Windows.DpiScale DpiScale
        {
            get => _dpiScale;
            // Notifies every dependent scaled property, since each of them is computed from the
            // scale.
            set
            {
                _dpiScale = value;
                InvokePropertyChanged(nameof(DpiScale));
                InvokePropertyChanged(nameof(ScaledWindowWidth));
                InvokePropertyChanged(nameof(ScaledWindowHeight));
                InvokePropertyChanged(nameof(Left));
                InvokePropertyChanged(nameof(Top));
            }
        }
        /// <summary>
        /// Starts at 1:1, so scaled and raw values match until UpdateDpi runs.
        /// </summary>
        protected System.Windows.DpiScale _dpiScale = new System.Windows.DpiScale(1, 1);
        public double Left
        {
            // The setter stores a raw value and the getter divides it by the scale, so _left 1920
            // at DpiScaleX 1.5 reads back as 1280.
            get => _left / DpiScale.DpiScaleX;
            set
            {
                _left = value;
                InvokePropertyChanged(nameof(Left));
            }
        }

        public double Top
        {
            get => _top / DpiScale.DpiScaleY;
            set
            {
                _top = value;
                InvokePropertyChanged(nameof(Top));
            }
        }

        private double _windowWidth;
        public double WindowWidth
        {
            get => _windowWidth;
            set
            {
                _windowWidth = value;
                InvokePropertyChanged(nameof(WindowWidth));
                InvokePropertyChanged(nameof(ScaledWindowWidth));
            }
        }

        private double _windowHeight;
        public double WindowHeight
        {
            get => _windowHeight;
            set
            {
                _windowHeight = value;
                InvokePropertyChanged(nameof(WindowHeight));
                InvokePropertyChanged(nameof(ScaledWindowHeight));
            }
        }

        /// <summary>
        /// Width 2560 at DpiScaleX 1.25 gives 2048.
        /// </summary>
        public double ScaledWindowWidth => WindowWidth / DpiScale.DpiScaleX;
        public double ScaledWindowHeight => WindowHeight / DpiScale.DpiScaleY;

        public DpiScaledViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            // A placeholder selection falls back to the entry at index 1 of ScreenDeviceModels.
            Model.ScreenDeviceModel screenDevice = _mainViewModel.SelectedScreenDevice.IsPlaceHolder
                ? _mainViewModel.ScreenDeviceModels[1]
                : _mainViewModel.SelectedScreenDevice;
            Rect = screenDevice.Rectangle;
            Top = Rect.Top;
            Left = Rect.Left;
            WindowWidth = Rect.Width;
            WindowHeight = Rect.Height;
            // Runs while the scale is still 1:1, so scaled and raw positions are equal at this
            // point.
            ApplyPositionWorkaround();
        }

        public void UpdateDpi(System.Windows.DpiScale newDpiScale)
        {
            // Position is reset to the raw screen rectangle before the scale changes, which drops
            // the one-unit offset applied by ApplyPositionWorkaround.
            Top = Rect.Top;
            Left = Rect.Left;
            AbDefault.AbstractApplication.Log.Info($"DpiScaledViewModel DPI changed from {DpiScale.DpiScaleX},{DpiScale.DpiScaleY} to {newDpiScale.DpiScaleX},{newDpiScale.DpiScaleY}");
            DpiScale = newDpiScale;
            AbDefault.AbstractApplication.Log.Info($"DpiScaledViewModel ScaledScreen:{ScaledWindowWidth}x{ScaledWindowHeight}\nScreen:{WindowWidth}x{WindowHeight}");
        }

        private void ApplyPositionWorkaround()
        {
            // Moves each coordinate one unit toward zero and leaves zero alone, so Top 1080
            // becomes 1079 and Left -1920 becomes -1919. The sign test reads the scaled getter,
            // which has the same sign as the raw field while the scale is positive.
            if (Top > 0)
                Top = _top - 1;
            else if (Top < 0)
                Top = _top + 1;

            if (Left > 0)
                Left = _left - 1;
            else if (Left < 0)
                Left = _left + 1;
        }
    }

    /// <summary>
    /// Positions the countdown window relative to the screen centre. The new Left, Top and DpiScale
    /// hide the base members, so base code such as ApplyPositionWorkaround and UpdateDpi still
    /// calls the base versions. Both sets share the same fields and raise notifications under the
    /// same property names.
    /// </summary>
    public class CountDownWindowViewModel : DpiScaledViewModel
    {
        public new System.Windows.DpiScale DpiScale
        {
            get => _dpiScale;
            set
            {
                _dpiScale = value;
                InvokePropertyChanged(nameof(DpiScale));
                InvokePropertyChanged(nameof(ScaledWindowWidth));
                InvokePropertyChanged(nameof(ScaledWindowHeight));
                InvokePropertyChanged(nameof(Left));
                InvokePropertyChanged(nameof(Top));
            }
        }
        
        public new double Left
        {
            // Adds half the screen width in scaled units and subtracts 150, and Rect.Width / 2 is
            // integer division. For _left 0, width 1920 and DpiScaleX 1.25: 0 + 960 / 1.25 - 150 =
            // 618.
            get => _left / DpiScale.DpiScaleX + Rect.Width / 2 / DpiScale.DpiScaleX - 150;
            set
            {
                _left = value;
                InvokePropertyChanged(nameof(Left));
            }
        }

        public new double Top
        {
            // Same pattern vertically, so _top 0, height 1080 and DpiScaleY 1 give 540 - 150 =
            // 390.
            get => _top / DpiScale.DpiScaleY + Rect.Height / 2 / DpiScale.DpiScaleY - 150;
            set
            {
                _top = value;
                InvokePropertyChanged(nameof(Top));
            }
        }

        public CountDownWindowViewModel(MainViewModel mainViewModel) : base(mainViewModel)
        {
            // Logs the position from this class's Left and Top, after the base constructor has
            // already set and nudged the raw fields.
            AbDefault.AbstractApplication.Log.Info($"CountDownWindow position: Left:{Left}, Top: {Top}");
            AbDefault.AbstractApplication.Log.Info($"CountDownWindow Window:{ScaledWindowWidth}x{ScaledWindowHeight} Screen:{WindowWidth}x{WindowHeight}");
        }
    }
}
