/*
 * Drives the save step after a capture. It either re-encodes the recorded file with FFmpeg through
 * Xabe.FFmpeg or copies it unchanged, and it exposes progress, status and result to an encoding
 * window. StartEncodingAsync and KeepVideoAsync reset the bindable state, show that window and
 * close the save window. EncodeInThreadAsync then validates the input, checks free space, builds
 * the conversion (codec, scale, watermark, audio) and runs it under a per-run
 * CancellationTokenSource. Progress callbacks feed Progress, which accumulates into
 * OverallProgress. Outside unit-test runs, every path ends in OnEncodingFinished, which sets the
 * final status and may shut the computer down; outputs from failed or cancelled runs are removed
 * before that.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AbCommons;
using AbCommons.Commands;
using AbCommons.Helper;
using AbCommons.ViewModels;
using AbDefault;
using AbLog;
using AbLog.Commons.Enumerations;
using AbLog.Commons.Interfaces;
using Schirmvideo.Helper;
using Schirmvideo.Model;
using Schirmvideo.View.Windows;
using Xabe.FFmpeg;
using Xabe.FFmpeg.Enums;
using Xabe.FFmpeg.Model;

namespace Schirmvideo.ViewModel.ViewModels;

public class EncoderViewModel : BaseViewModel
{
    #region Members

    private readonly MainViewModel _mainViewModel;
    /// <summary>
    /// Multiline lets ^ and $ match at each line of a multi-line FFmpeg message, so any single line
    /// that starts with "Error" and ends with the disk-full text counts; GetReasonFromException
    /// uses it to add the NoSpaceLeft flag.
    /// </summary>
    private readonly Regex _noSpaceLeftRegex = new("^Error.*No space left on device\\s*$", RegexOptions.Compiled | RegexOptions.Multiline);

    /// <summary>
    /// Divisor in the Progress setter; at 1, each percent of pass progress adds one percent to
    /// OverallProgress.
    /// </summary>
    private readonly int _encodingPass = 1;
    /// <summary>
    /// Treated as a flags value: later steps test bits with HasFlag and combine them with |=, so a
    /// result can be Error together with NoSpaceLeft.
    /// </summary>
    private EncodingResult _encodingResult;

    private bool _isAnimationCompleted;
    private bool _isDone;
    private bool _isIdle;
    /// <summary>
    /// Set by RestartEncoding so that closing the encoding window leaves the newly opened save
    /// window in front instead of returning to the main window; ResetProperties clears it for each
    /// new run.
    /// </summary>
    private bool _overrideDefaultWindowBehavior;
    private bool _startAnimation;
    private bool _videoDeleted;

    private double _overallProgress;
    private double _progress;
    /// <summary>
    /// Created anew by StartEncodingAsync for each run; CancelEncoding cancels it, and
    /// EncodeInThreadAsync reads IsCancellationRequested to tell a cancellation from a failure.
    /// </summary>
    private CancellationTokenSource _cts;

    private string _encodingStatus;
    private string _statusMessage;

    #endregion

    #region Commands

    public event EventHandler EncodingStarted;
    public event EventHandler EncodingFinished;
    public ICommand RestartEncodingCommand { get; private set; }
    public ICommand OpenExplorerCommand { get; private set; }
    public ICommand StartVideoCommand { get; private set; }
    public ICommand DeleteVideoCommand { get; private set; }
    public ICommand RequestCancelEncodingCommand { get; private set; }

    #endregion

    #region Properties

    public EncodingParams EncodingParams { get; set; }

    public EncodingResult EncodingResult
    {
        get => _encodingResult;
        private set
        {
            // ErrorOccurred and ErrorResolutionMessage are computed from this value and have no
            // fields of their own, so the UI only refreshes them through these explicit
            // notifications.
            if (SetProperty(ref _encodingResult, value))
            {
                InvokePropertyChanged("ErrorOccurred");
                InvokePropertyChanged("ErrorResolutionMessage");
            }
        }
    }

    public bool ErrorOccurred => _encodingResult.HasFlag(EncodingResult.Error);

    public string ErrorResolutionMessage
    {
        get
        {
            if (EncodingResult.HasFlag(EncodingResult.Error))
            {
                // The disk-full reason picks the hint to choose another target; any other error,
                // e.g. a plain Error from a corrupt input, gets the hint to try another format.
                // Without the Error bit the message is null.
                var stringId = EncodingResult.HasFlag(EncodingResult.NoSpaceLeft)
                    ? "Schirmvideo.TryDifferentTarget"
                    : "Schirmvideo.TryDifferentFormat";
                return AbstractApplication.Language.GetTranslation(stringId);
            }

            return null;
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public double OverallProgress
    {
        get => _overallProgress;
        // Clamped to 0–100, so deltas accumulated by the Progress setter can never push the bar
        // past its ends; e.g. 104 is stored as 100.
        private set => SetProperty(ref _overallProgress, value > 100.0 ? 100.0 : value < 0.0 ? 0.0 : value);
    }

    public bool StartAnimation
    {
        get => _startAnimation;
        private set => SetProperty(ref _startAnimation, value);
    }

    public bool IsAnimationCompleted
    {
        get => _isAnimationCompleted;
        private set => SetProperty(ref _isAnimationCompleted, value);
    }

    public bool IsIdle
    {
        get => _isIdle;
        set => SetProperty(ref _isIdle, value);
    }

    public bool VideoDeleted
    {
        get => _videoDeleted;
        private set => SetProperty(ref _videoDeleted, value);
    }

    public string EncodingStatus
    {
        get => _encodingStatus;
        private set => SetProperty(ref _encodingStatus, value);
    }

    public double Progress
    {
        get => _progress;
        private set
        {
            // A zero reading, as in ResetProperties, is not counted as a negative delta; otherwise
            // the gain is added, e.g. moving from 40 to 55 adds 15 to OverallProgress.
            if (!value.Equals(0))
            {
                var delta = value - _progress;
                OverallProgress += delta / _encodingPass;
            }

            SetProperty(ref _progress, value);
        }
    }
    public bool IsDone
    {
        get => _isDone;
        private set
        {
            SetProperty(ref _isDone, value);
            if (_isDone)
            {
                // IsAnimationCompleted follows 1.5 seconds later without blocking the caller's
                // thread.
                StartLoadingFinishedAnimation();
            }
        }
    }

    #endregion

    #region Initialization

    public EncoderViewModel(MainViewModel mainViewModel)
    {
        _mainViewModel = mainViewModel;
        OverallProgress = 0;
        IsIdle = true;
        IsDone = false;
        VideoDeleted = false;
        InitCommands();
    }

    private void InitCommands()
    {
        OpenExplorerCommand = new RelayCommand(OpenExplorer, CanOpenExplorer);
        StartVideoCommand = new RelayCommand(StartVideo);
        DeleteVideoCommand = new RelayCommand(DeleteVideo);
        RestartEncodingCommand = new RelayCommand(RestartEncoding);
        RequestCancelEncodingCommand = new RelayCommand(RequestCancelEncoding);
    }

    #endregion

    #region Commands event bindings

    private async void StartLoadingFinishedAnimation()
    {
        StartAnimation = true;
        await Task.Delay(1500);
        // A run started again in the meantime has reset IsDone and must not count as finished.
        if (IsDone)
        {
            IsAnimationCompleted = true;
        }
    }

    private void RestartEncoding(object obj)
    {
        // Must be set before the window closes, because OnEncodingWindowClosed reads it during
        // Close; the save window gets the same input path, or the capture file when no parameters
        // exist.
        _overrideDefaultWindowBehavior = true;
        _mainViewModel.ShowSaveVideoWindow(EncodingParams?.InputPath
                                           ?? _mainViewModel.CaptureViewModel.CaptureFilePath);
        (obj as Window)?.Close();
    }

    private void StartVideo(object obj)
    {
        try
        {
            // The output path goes straight to Process.Start; any failure is logged and shown in a
            // message box instead of ending the command.
            Process.Start(EncodingParams.OutputFullPath);
        }
        catch (Exception ex)
        {
            // Unable to start => e.g. unknown media player or corrupt file (e.g. 0 bytes webm)
            AbstractApplication.Log?.Error("Could not start video", ex);
            var title = AbstractApplication.Language.GetTranslation("Schirmvideo.Error");
            MessageBox.Show(AbstractApplication.Language.GetTranslation("Schirmvideo.ErrorPlayVideo"), title, MessageBoxButton.OK);
        }
    }

    private void DeleteVideo(object obj)
    {
        // The confirmation dialog is skipped when the user chose not to be asked again.
        bool shouldConfirm = !_mainViewModel.IsDoNotAskAgainOnVideoDeletionSelected;

        var window = obj as EncodingWindow;

        // The window from the command parameter owns the dialog; it is shown again both when the
        // user declines and, through finally, after any delete attempt.
        if (shouldConfirm && !AskForDeleteConfirmation(window))
        {
            // User does not want to delete
            window.Show();
            return;
        }

        try
        {
            AbstractApplication.Log?.Info($"Deleting file '{EncodingParams.OutputFullPath}'...");
            File.Delete(EncodingParams.OutputFullPath);

            // VideoDeleted and the status change only after File.Delete has returned; on any
            // exception both keep their old values and only the log records the failure.
            VideoDeleted = true;

            StatusMessage = AbstractApplication.Language.GetTranslation("Schirmvideo.Deleted");
        }
        // 32    = file is opened by another process
        // other = file is locked by another process, drive is busy, disk is full, ...
        catch (Win32Exception win32Exception)
        {
            AbstractApplication.Log?.Error("Cannot delete video", win32Exception);
        }
        catch (Exception exception)
        {
            AbstractApplication.Log?.Error("Cannot delete video", exception);
        }
        finally
        {
            // Reopen window
            window.Show();
        }
    }

    private bool CanOpenExplorer(object obj)
    {
        if (EncodingParams == null)
        {
            return false;
        }

        // Serves as the command's CanExecute, so opening the folder is disabled until parameters
        // exist and their output folder is on disk.
        return Directory.Exists(EncodingParams.OutputDirectory);
    }

    private void OpenExplorer(object obj)
    {
        // Only null parameters are checked here; whether the folder exists is left to
        // CanOpenExplorer.
        if (EncodingParams == null)
        {
            return;
        }

        Process.Start(EncodingParams.OutputDirectory);
    }

    private void RequestCancelEncoding(object obj)
    {
        var encodingWindow = obj as Window;
        // Only forwards: the window from the command parameter, or null if it is no Window, goes
        // to the main view model's cancel request.
        _mainViewModel.RequestCancelEncoding(encodingWindow, null);
    }

    private static bool AskForDeleteConfirmation(Window window)
    {
        var confirmationDialog = new ConfirmDeleteVideoWindow()
        {
            Owner = window,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };

        // ShowDialog returns null, true or false; null counts as no, so nothing is deleted.
        var result = confirmationDialog.ShowDialog();
        confirmationDialog.Close();
        return result ?? false;
    }

    #endregion

    #region Encoding

    public async Task StartEncodingAsync(bool isUnitTest = false)
    {
        // A fresh token source per run, so a cancellation left from an earlier run does not stop
        // this one.
        _cts = new CancellationTokenSource();

        // Unit tests skip the property reset and the window and go straight to encoding.
        if (!isUnitTest)
        {
            ResetProperties();

            // Show loading screen
            var encodingWindow = new EncodingWindow();
            // Making the encoding window the application's MainWindow lets CheckForShutdown close
            // it through Application.Current.MainWindow; its Closed handler returns to the main
            // window unless a restart overrides that.
            Application.Current.MainWindow = encodingWindow;
            encodingWindow.Closed += OnEncodingWindowClosed;
            encodingWindow.Show();

            _mainViewModel.CloseSaveVideoWindow();
        }

        await EncodeInThreadAsync(_cts, isUnitTest);
    }

    public async Task KeepVideoAsync()
    {
        ResetProperties();

        var encodingWindow = new EncodingWindow();
        Application.Current.MainWindow = encodingWindow;
        encodingWindow.Closed += OnEncodingWindowClosed;
        encodingWindow.Show();

        _mainViewModel.CloseSaveVideoWindow();

        try
        {
            StatusMessage = AbstractApplication.Language.GetTranslation("Schirmvideo.Saving");

            // When input and output resolve to the same full path, compared case-insensitively
            // (a.mp4 and A.MP4 match), the recording is already in place and nothing is copied.
            if (!string.Equals(Path.GetFullPath(EncodingParams.InputPath), Path.GetFullPath(EncodingParams.OutputFullPath), StringComparison.OrdinalIgnoreCase))
            {
                await CopyVideoWithoutEncodingAsync(EncodingParams.InputPath, EncodingParams.OutputFullPath);
            }

            // Keeping counts as a success, so the finished status is shown and the shutdown option
            // is honoured.
            OnEncodingFinished(EncodingResult.Success);
        }
        catch (Exception exception)
        {
            AbstractApplication.Log?.Error("Error while keeping the recorded video", exception);
            EncodingResult = EncodingResult.Error;

            // The output is removed only when it is a different file from the input; with matching
            // paths, deleting it would remove the recording itself.
            if (!string.Equals(Path.GetFullPath(EncodingParams.InputPath), Path.GetFullPath(EncodingParams.OutputFullPath), StringComparison.OrdinalIgnoreCase))
            {
                DeleteVideoTargetFile(null, EncodingParams.OutputFullPath);
            }

            OnEncodingFinished(EncodingResult);
        }
    }

    private static async Task CopyVideoWithoutEncodingAsync(string inputPath, string outputPath)
    {
        // The copy goes to a unique sibling name such as output.mp4.<32 hex digits>.tmp in the
        // same folder, so an existing output is not touched until the copy has fully succeeded.
        var temporaryPath = outputPath + "." + Guid.NewGuid().ToString("N") + ".tmp";

        try
        {
            // Only the copy runs on a thread pool thread; the replace or move afterwards continues
            // on the caller's context.
            await Task.Run(() => File.Copy(inputPath, temporaryPath));

            if (File.Exists(outputPath))
            {
                // File.Replace swaps the temporary file in for an existing output without keeping
                // a backup; File.Move covers the case where no output exists yet.
                File.Replace(temporaryPath, outputPath, null);
            }
            else
            {
                File.Move(temporaryPath, outputPath);
            }
        }
        finally
        {
            // After success the temporary name no longer exists; after a failed copy, replace or
            // move this removes the leftover.
            if (File.Exists(temporaryPath))
            {
                File.Delete(temporaryPath);
            }
        }
    }

    public void CancelEncoding()
    {
        try
        {
            // Cancel can throw, e.g. from registered callbacks; the error is logged so the UI
            // reset below still happens.
            _cts?.Cancel();
        }
        catch (Exception exception)
        {
            AbstractApplication.Log?.Error("Error while cancelling encoding", exception);
        }

        // The UI is updated at once without waiting for the conversion to stop; IsDone is set to
        // false here, not true.
        EncodingStatus = "Aborted.";
        IsIdle = true;
        IsDone = false;
        StatusMessage = AbstractApplication.Language.GetTranslation("Schirmvideo.Aborted");
    }

    /// <summary>
    /// Reset all visibility and action properties in UI
    /// </summary>
    private void ResetProperties()
    {
        // Each run starts from a clean state, so a reused view model does not show the last run's
        // result, deletion state or progress.
        EncodingStatus = AbstractApplication.Language.GetTranslation("Schirmvideo.Analyzing");
        StatusMessage = "";
        IsDone = false;
        IsIdle = false;
        IsAnimationCompleted = false;
        EncodingResult = EncodingResult.None;
        _overrideDefaultWindowBehavior = false;
        OverallProgress = 0;
        Progress = 0;
        VideoDeleted = false;
    }

    /// <summary>
    /// Loading wheel window close before or after encoding. If before => Return to main window
    /// </summary>
    private void OnEncodingWindowClosed(object sender, EventArgs e)
    {
        // Closing the encoding window normally returns to the main window; RestartEncoding sets
        // the override so the save window it opened stays in front.
        if (!_overrideDefaultWindowBehavior)
        {
            _mainViewModel.ShowMainWindow();
        }
    }

    /// <summary>
    /// Convert video
    /// </summary>
    private async Task EncodeInThreadAsync(CancellationTokenSource cts, bool isUnitTest)
    {
        IAbLog log = null;
        if (!isUnitTest)
        {
            // Notify about encoding start (call form view to not use the main thread)
            EncodingStarted?.Invoke(this, EventArgs.Empty);
            // Each run gets its own verbose log; in unit tests the log stays null and every log?.
            // call is skipped.
            log = InitLogger();
        }

        try
        {
            // A leftover output from an earlier attempt is removed first, so a failure never
            // leaves an old file looking like this run's result.
            DeleteVideoTargetFile(log, EncodingParams.OutputFullPath);

            // Input video
            if (!File.Exists(EncodingParams.InputPath))
            {
                log?.Error("Recorded video file could not be located: '" + EncodingParams.InputPath + "'");
                EncodingResult = EncodingResult.Error;
                return;
            }

            // MediaInfo
            var fileInfo = new FileInfo(EncodingParams.InputPath);
            if (fileInfo.Length <= 0)
            {
                log?.Error("Recorded video file is empty: '" + EncodingParams.InputPath + "'");
                EncodingResult = EncodingResult.Error;
                return;
            }

            // A file that exists and has bytes can still fail here when FFmpeg cannot read its
            // properties.
            if (FFmpegManager.TryGetMediaProperties(log, EncodingParams.InputPath) == null)
            {
                log?.Error("Recorded video file is incomplete or corrupt: '" + EncodingParams.InputPath +
                           "'. Please record again.");
                EncodingResult = EncodingResult.Error;
                return;
            }

            var videoInfo = FFmpegManager.CreateMediaInfo(log, EncodingParams.InputPath);
            if (videoInfo == null)
            {
                EncodingResult = EncodingResult.Error;
                return;
            }

            log?.Info("Got video info");
            FFmpegManager.LogVideoInfo(log, videoInfo, fileInfo);

            // Check if target video target drive has enough empty space.
            var targetDrive = Path.GetPathRoot(EncodingParams.OutputDirectory);
            // The input file's size stands in for the output size; e.g. 2 GB free for a 3 GB
            // recording asks the user, who may continue anyway. A negative free-space value skips
            // the check.
            var freeSpaceBytes = DriveInfoHelper.GetFreeSpaceBytes(targetDrive);
            log?.Info($"Free space on drive '{targetDrive}' : {freeSpaceBytes} bytes");

            if (freeSpaceBytes >= 0 && freeSpaceBytes < fileInfo.Length &&
                !_mainViewModel.RequestInsufficientSpaceConfirmation(null, freeSpaceBytes, targetDrive))
            {
                log?.Info($"User aborted encoding due to (potentially) insufficient space on target drive.");
                // A space-based stop is Cancelled, not Error, so OnEncodingFinished shows the
                // aborted status; the token is not cancelled, so finally deletes nothing.
                EncodingResult = EncodingResult.Cancelled;
                return;
            }

            // Set encoding values
            var encoding = GetVideoCodec(EncodingParams.Extension);

            // The size read from the video wins; the capture area rectangle is used only when the
            // video gives none, and if both fail the run ends with Error.
            var originalSize = FFmpegManager.TryGetVideoSize(log, videoInfo) ??
                               FFmpegManager.TryGetVideoSizeFromCaptureArea(log, _mainViewModel.CaptureViewModel.CaptureAreaRectangle);

            if (originalSize == null)
            {
                EncodingResult = EncodingResult.Error;
                return;
            }

            log?.Info("Got video size");

            IConversion conversion = new Conversion()
                // Input path of the recorded video
                .SetInput(EncodingParams.InputPath)
                // Output path of the converted video
                .SetOutput(EncodingParams.OutputFullPath)
                // Create bitrate
                .SetVideo(encoding, 50000)
                // Adding speed detoriates the result
                .SetSpeed(Speed.SuperFast)
                .SetFrameRate(EncodingParams.FramesPerSecond)
                .UseMultiThread(false)
                .AddParameter("-max_muxing_queue_size 400 -pix_fmt yuv420p");

            conversion.UseMultiThread(true);

            // Add resolution and advanced settings
            conversion = SetScaleAndWaterMark(log, EncodingParams.ApplyWaterMark, EncodingParams.Resolution,
                originalSize, EncodingParams.KeepAspectRatio, conversion);

            conversion = SetAudio(log, encoding, videoInfo, conversion);

            if (!isUnitTest)
            {
                // Listeners are attached only outside unit tests, since they update bound
                // properties and write to the per-run log.
                AddConversionListener(log, conversion);
            }

            // Built once so the exact parameters can be logged before the start and again on
            // failure.
            var conversionParams = conversion.Build();

            log?.Info("Conversion parameter created. Starting conversion with parameter: " + conversionParams);

            var result = await conversion.Start(cts.Token);
            log?.Info($"Conversion result: {result}(Cancelled: {_cts.IsCancellationRequested})");

            // A false result without a cancel request is Error; a cancel request sets Cancelled
            // whatever the result was.
            if (!result && !_cts.IsCancellationRequested)
            {
                EncodingResult = EncodingResult.Error;
                log?.Info("Conversion failed. Conversion parameter: " + conversionParams);
            }
            else if (_cts.IsCancellationRequested)
            {
                // Without this the result stays None, which OnEncodingFinished takes for success.
                EncodingResult = EncodingResult.Cancelled;
            }
        }
        catch (Exception exception)
        {
            // A conversion that ends by throwing after a cancellation is still reported as
            // cancelled.
            EncodingResult = _cts.IsCancellationRequested ? EncodingResult.Cancelled : EncodingResult.Error;
            if (!isUnitTest)
            {
                log?.Error("Error while converting video", exception);

                // Adds the disk-full reason found in the exception message, so the message bar
                // suggests another target.
                EncodingResult |= GetReasonFromException(exception);

                if (exception.InnerException != null)
                {
                    log?.Error("Error while converting video (Inner Exception)", exception.InnerException);
                }
            }
        }
        finally
        {
            // After any error or cancellation the output is removed, so no partial video is left
            // at the target path.
            if (ErrorOccurred || _cts.IsCancellationRequested)
            {
                DeleteVideoTargetFile(log, EncodingParams.OutputFullPath);
            }

            if (!isUnitTest)
            {
                // OnEncodingFinished runs for early returns, failures and successes alike.
                OnEncodingFinished(EncodingResult);
            }
        }
    }

    private EncodingResult GetReasonFromException(Exception ex)
    {
        var reason = EncodingResult.None;

        // Only the outer exception's message is searched; the inner exception is logged but not
        // tested.
        if (_noSpaceLeftRegex.IsMatch(ex.Message))
        {
            reason |= EncodingResult.NoSpaceLeft;
        }

        return reason;
    }

    private static IAbLog InitLogger()
    {
        // Init log

        var timestamp = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);
        var logFileName = $"{StringConstants.EncodingProcessLogFilePrefix}_{timestamp}";
        var logFileNameWithExtension = $"{logFileName}.log";

        var logFile = Path.Combine(
            Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(AbstractApplication.AppInformation),
                StringConstants.EncodingProcessLogDirectoryName), logFileNameWithExtension);

        AbstractApplication.Log?.Info($"Start video encoding (See {logFileNameWithExtension})");

        // Each run writes its own log file, named by time stamp, under the app's local data
        // conversions folder.
        return new Log(null, AbCoreInfo.VersionFormatted, AbLogLevel.Verbose, logFile, 50, -1, -1, logFileName,
            true, true);
    }

    private static VideoCodec GetVideoCodec(string extension)
    {
        // Comparison is exact and case-sensitive: ".wmv" gives MPEG-2 video, ".webm" gives VP9,
        // and anything else, including ".WMV" or ".mp4", gives H.264.
        if (extension.Equals(".wmv"))
        {
            return VideoCodec.mpeg2video;
        }

        if (extension.Equals(".webm"))
        {
            return VideoCodec.vp9;
        }

        return VideoCodec.h264;
    }

    private IConversion SetScaleAndWaterMark(IAbLog log, bool applyWaterMark, EncodingResolution resolution,
        VideoSize originalSize, bool keepAspectRatio, IConversion conversion)
    {
        // Scaling:
        // 1. Find 4k, 1080p, 720p, 480p or original as new resolution
        // 2. apply new scale by resizing the video

        // Apply water mark
        // First adding, then selecting start time

        log?.Info("Adding scale settings");

        // With false, the target is always a fixed preset size, or the source size for Original,
        // never a -1 width, so the aspect handling below works from concrete numbers.
        VideoSize targetSize = CalculateTargetVideoSize(resolution, originalSize, false);

        var scaleSettings = $"scale={targetSize.Resolution}";
        var watermarkSettings = "";

        if (keepAspectRatio)
        {
            // When the source is smaller in both dimensions it is upscaled until one side meets the
            // target, the side that is wider relative to the target's ratio; -2 keeps the ratio
            // and an even length, which yuv420p needs.
            if (originalSize.Width < targetSize.Width && originalSize.Height < targetSize.Height)
            {
                // For example, 800x600 to 1920x1080 gives scale=-2:1080, so the output is
                // 1440x1080.
                var widerThanTarget = originalSize.Width * targetSize.Height > originalSize.Height * targetSize.Width;
                var confinementSizeX = widerThanTarget ? targetSize.Width : -2;
                var confinementSizeY = widerThanTarget ? -2 : targetSize.Height;
                scaleSettings = $"scale={confinementSizeX}:{confinementSizeY}";
            }
            else
            {
                // Source larger in at least one side: shrink to fit inside the target while
                // keeping its ratio, then pad centred to the exact size; e.g. 1280x1024 into
                // 1280x720 shrinks to 900x720 and pads 190 pixels on each side. With Original the
                // target equals the source, so the pad is zero.
                var decreaseAndPad = $"decrease,pad={targetSize.Width}:{targetSize.Height}:(ow-iw)/2:(oh-ih)/2";
                scaleSettings += ":force_original_aspect_ratio=" + decreaseAndPad;
            }
        }

        if (applyWaterMark)
        {
            // Make relative paths work
            Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            var watermarkText = AbstractApplication.Language.GetTranslation("Schirmvideo", "Schirmvideo.WatermarkText");

            // Workaround to avoid using backslash in ffmpeg parameters
            var startDelay = "2";
            var cycleDivider = "9";
            // A half-transparent white bar, as wide as the frame and 50 pixels tall near the top,
            // carries text that scrolls right to left: x = w - mod(max(t-2,0)*(w+tw)/9, w+tw)
            // holds it at the right edge for 2 seconds, then moves it w+tw pixels every 9 seconds
            // and wraps. The escaped commas keep ffmpeg from reading them as filter separators.
            watermarkSettings = "," +
                                $"drawbox=color=white@0.5:width=iw:height=50:y=(ih*0.05-15):t=fill," +
                                $"drawtext=" +
                                "fontfile=Assets/Fonts/OpenSans-Regular.ttf:" +
                                $"text=\"{watermarkText}\":" +
                                "fontsize=30:" +
                                "fontcolor=black@0.8:" +
                                $"x=w-mod(max(t-{startDelay}\\,0)*(w+tw)/{cycleDivider}\\,(w+tw)):" +
                                "y=h*0.05";
        }

        // Scaling comes first in the chain, so the bar and text are drawn on the already scaled
        // frames.
        conversion.AddParameter($"-vf {scaleSettings}{watermarkSettings}");

        return conversion;
    }

    private static VideoSize CalculateTargetVideoSize(EncodingResolution resolution, VideoSize original, bool keepAspectRatio)
    {
        // Presets map to standard heights of 2160, 1080, 720, 576 and 480 lines; the keep-ratio
        // form would use width -1 so ffmpeg derives it. Unknown values fall back to the source
        // size, like Original.
        switch (resolution)
        {
            case EncodingResolution._4K:
                return keepAspectRatio ? new VideoSize(-1, 2160) : VideoSize.Uhd2160;
            case EncodingResolution.P1080:
                return keepAspectRatio ? new VideoSize(-1, 1080) : VideoSize.Hd1080;
            case EncodingResolution.P720:
                return keepAspectRatio ? new VideoSize(-1, 720) : VideoSize.Hd720;
            case EncodingResolution.P576:
                return keepAspectRatio ? new VideoSize(-1, 576) : VideoSize.Pal;
            case EncodingResolution.P480:
                return keepAspectRatio ? new VideoSize(-1, 480) : VideoSize.Vga;
            case EncodingResolution.Original:
            default:
                return original;
        }
    }

    private IConversion SetAudio(
        IAbLog log, VideoCodec codec, IMediaInfo videoInfo, IConversion conversion)
    {
        log?.Info("Adding audio settings");

        var properties = FFmpegManager.TryGetMediaProperties(log, videoInfo);

        // Audio is left out only when the properties were read and show no audio format; when they
        // cannot be read, audio is still requested and a warning is logged.
        if (properties != null && properties.AudioFormat == null)
        {
            return conversion;
        }

        if (properties == null)
        {
            log?.Warn("Audio metadata unavailable; attempting to include audio in conversion.");
        }

        /*
         * http://www.ffmpeg.org/ffmpeg-codecs.html
         */
        var audioCodec = codec == VideoCodec.vp9 ? AudioCodec.vorbis : AudioCodec.aac;
        conversion.SetAudio(audioCodec, GetAudioQuality(_mainViewModel.SettingsViewModel.AudioBitrate));

        return conversion;
    }

    private static AudioQuality GetAudioQuality(int bitrate)
    {
        // Only the exact values 64, 192 and 384 change the quality; any other setting, e.g. 128,
        // maps to Normal.
        switch (bitrate)
        {
            case 64: return AudioQuality.Low;
            case 192: return AudioQuality.High;
            case 384: return AudioQuality.VeryHigh;
            default:
                return AudioQuality.Normal;
        }
    }

    private void AddConversionListener(IAbLog log, IConversion conversion)
    {
        // The handlers close over this run's log, so FFmpeg output and progress land in the run's
        // own log file.
        conversion.OnDataReceived += (sender, e) => Conversion_OnDataReceived(log, e);
        conversion.OnProgress += (duration, totalLength) => Conversion_OnProgress(log, duration, totalLength);
    }

    private static void Conversion_OnDataReceived(IAbLog log, DataReceivedEventArgs e)
    {
        log?.Info(e.Data);
    }

    private void Conversion_OnProgress(IAbLog log, TimeSpan duration, TimeSpan totalLength)
    {
        if (duration.Ticks < 0L)
        {
            // Skip duration resets
            return;
        }

        // The fraction is rounded to two places, then scaled: 30 s of 120 s gives 0.25 and 25; 59
        // s of 120 s gives 0.49 and 49. Values outside 0–100 are logged and dropped.
        var percent = (int)(Math.Round(duration.TotalSeconds / totalLength.TotalSeconds, 2) * 100);
        if (percent >= 0 && percent <= 100)
        {
            Progress = percent;
            // The shown percentage is the overall value with no decimals, set after Progress so it
            // already includes this step.
            EncodingStatus = $"{OverallProgress:F0}%";
            log?.Info($"{percent}% ({Progress}, {OverallProgress})");
        }
        else
        {
            log?.Info($"Skipped '{duration}', '{totalLength}'");
        }

        // Set on every callback, skipped ones included, so the status reads as saving once data
        // flows.
        StatusMessage = AbstractApplication.Language.GetTranslation("Schirmvideo.Saving");
    }

    public void OnEncodingFinished(EncodingResult result = EncodingResult.Success)
    {
        // Raised before the UI state changes, so handlers still see the old IsDone and status.
        EncodingFinished?.Invoke(this, EventArgs.Empty);

        IsIdle = true;
        // Setting IsDone starts the finishing animation for every outcome, errors and aborts
        // included.
        IsDone = true;
        EncodingStatus = "";

        // Error is checked first, so a result with both Error and Cancelled reads as an error;
        // only a result with neither bit, None included, counts as finished and may shut down.
        if (result.HasFlag(EncodingResult.Error))
        {
            StatusMessage = AbstractApplication.Language.GetTranslation("Schirmvideo.ErrorWhileSaving");
        }
        else if (result.HasFlag(EncodingResult.Cancelled))
        {
            StatusMessage = AbstractApplication.Language.GetTranslation("Schirmvideo.Aborted");
        }
        else
        {
            StatusMessage = AbstractApplication.Language.GetTranslation("Schirmvideo.SavingFinished");
            CheckForShutdown();
        }
    }

    private void CheckForShutdown()
    {
        if (EncodingParams.ShutdownComputer)
        {
            // Windows shutdown: /s shuts down, /f forces running programs to close and /t 10 waits
            // ten seconds; no console window is shown.
            Process.Start(new ProcessStartInfo("shutdown", "/s /f /t 10")
            {
                CreateNoWindow = true,
                UseShellExecute = false
            });

            // Normally this is the encoding window that StartEncodingAsync or KeepVideoAsync made
            // the main window.
            Application.Current.MainWindow.Close();
        }
    }

    private static void DeleteVideoTargetFile(IAbLog log, string path)
    {
        // As the output file should only exist, if the encoding went wrong, we can safely delete the old file
        try
        {
            if (File.Exists(path))
            {
                log?.Info($"Deleting file '{path}'...");
                File.Delete(path);
            }
        }
        catch (Exception exception)
        {
            // Failures are logged, not thrown, so cleanup inside a catch or finally block cannot
            // replace the real outcome; with a null log, as from KeepVideoAsync, the message is
            // dropped.
            log?.Info("Error while cleaning up files info (" + path + ")", exception);
        }
    }
    #endregion
}
