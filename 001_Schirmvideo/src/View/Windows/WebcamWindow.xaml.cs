using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AbDefault;
using Schirmvideo.Model;
using Schirmvideo.ViewModel.ViewModels;
using Schirmvideo.Win32Api;

namespace Schirmvideo.View.Windows
{
    /// <summary>
    /// Shows the live picture of the webcam selected in the settings. ffmpeg reads the camera
    /// through DirectShow and writes raw bgr24 frames to its standard output, which are copied
    /// into the image; the window closes itself when the camera cannot be read.
    /// </summary>
    public partial class WebcamWindow : Window
    {
        /// <summary>
        /// A frame size such as "640x480"; the digit limits keep codec tags like "0x18524742"
        /// from matching.
        /// </summary>
        private static readonly Regex FrameSizeRegex = new Regex(@"\b(\d{2,5})x(\d{2,5})\b");

        private readonly ManualResetEventSlim _frameSizeKnown = new ManualResetEventSlim(false);
        private Process _process;
        private string _deviceName;
        private volatile bool _closed;
        private bool _isOutputSection;
        private string _lastErrorLine;
        private int _frameWidth;
        private int _frameHeight;
        private WriteableBitmap _bitmap;

        public WebcamWindow(MainViewModel mainViewModel)
        {
            DataContext = mainViewModel;
            // Started once shown, so that the device chosen by the time the window is loaded
            // counts and a failure can close a window that is already open.
            Loaded += (_, _) => StartWebcam();
            InitializeComponent();
        }

        private void StartWebcam()
        {
            VideoDeviceModel device = App.VideoDeviceManager.AvailableVideoDevices.FirstOrDefault(x => x.IsSelected);
            if (device == null)
            {
                CloseAfterFailure("No webcam is selected.");
                return;
            }

            _deviceName = device.Name;
            try
            {
                Process process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = ScreenRecorder.ResolveFFmpegExecutable(),
                        // dshow takes the friendly name; the output is uncompressed bgr24 on
                        // stdout, the size of a frame is read from the stderr log.
                        Arguments = $"-hide_banner -nostdin -f dshow -i video=\"{_deviceName}\" -an -f rawvideo -pix_fmt bgr24 -",
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    }
                };
                process.ErrorDataReceived += Process_ErrorDataReceived;
                AbstractApplication.Log?.Info($"Starting webcam preview: {process.StartInfo.FileName} {process.StartInfo.Arguments}");
                process.Start();
                _process = process;
                _process.BeginErrorReadLine();
            }
            catch (Exception ex)
            {
                AbstractApplication.Log?.Error($"Webcam '{_deviceName}' could not be opened.", ex);
                Close();
                return;
            }

            new Thread(ReadFrames) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Looks for the output stream line, e.g. "Stream #0:0: Video: rawvideo (BGR[24] /
        /// 0x18524742), bgr24(...), 640x480, ...", after "Output #0"; the input line above it may
        /// name another size. The end of stderr means ffmpeg has ended.
        /// </summary>
        private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null)
            {
                _frameSizeKnown.Set();
                return;
            }

            _lastErrorLine = e.Data;
            if (e.Data.StartsWith("Output #0"))
            {
                _isOutputSection = true;
            }
            else if (_isOutputSection && _frameWidth == 0 && e.Data.Contains("Video:"))
            {
                Match match = FrameSizeRegex.Match(e.Data);
                if (match.Success)
                {
                    _frameWidth = int.Parse(match.Groups[1].Value);
                    _frameHeight = int.Parse(match.Groups[2].Value);
                    _frameSizeKnown.Set();
                }
            }
        }

        /// <summary>
        /// Runs on its own thread. Each frame is handed to the UI thread synchronously, so the
        /// buffer is not refilled while it is drawn and ffmpeg is never read ahead of the screen.
        /// </summary>
        private void ReadFrames()
        {
            _frameSizeKnown.Wait();
            if (_frameWidth > 0)
            {
                int stride = _frameWidth * 3;
                byte[] frame = new byte[stride * _frameHeight];
                Stream output = _process.StandardOutput.BaseStream;
                while (!_closed && ReadFrame(output, frame))
                {
                    Dispatcher.Invoke(new Action(() => ShowFrame(frame, stride)));
                }
            }

            // Reaching here while the window is open means ffmpeg ended on its own: the camera
            // could not be opened, is in use or was unplugged.
            if (!_closed)
            {
                CloseAfterFailure($"Webcam '{_deviceName}' could not be read: {_lastErrorLine}");
            }
        }

        private static bool ReadFrame(Stream stream, byte[] frame)
        {
            int offset = 0;
            while (offset < frame.Length)
            {
                int read = stream.Read(frame, offset, frame.Length - offset);
                if (read == 0)
                {
                    return false;
                }

                offset += read;
            }

            return true;
        }

        private void ShowFrame(byte[] frame, int stride)
        {
            if (_closed)
            {
                return;
            }

            if (_bitmap == null)
            {
                _bitmap = new WriteableBitmap(_frameWidth, _frameHeight, 96, 96, PixelFormats.Bgr24, null);
                WebcamImage.Source = _bitmap;
            }

            _bitmap.WritePixels(new Int32Rect(0, 0, _frameWidth, _frameHeight), frame, stride, 0);
        }

        /// <summary>
        /// Callable from any thread; closing raises Closed, on which MainViewModel switches the
        /// webcam off.
        /// </summary>
        private void CloseAfterFailure(string message)
        {
            AbstractApplication.Log?.Error(message);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!_closed)
                {
                    Close();
                }
            }));
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        protected override void OnClosed(EventArgs e)
        {
            _closed = true;
            // Waiting for the exit frees the camera before a new window may open it again; the
            // reader thread then sees the end of the output and stops.
            try
            {
                if (_process != null && !_process.HasExited)
                {
                    _process.Kill();
                    _process.WaitForExit(2000);
                }
            }
            catch { }

            base.OnClosed(e);
        }
    }
}
