/*
 * Records a screen rectangle to a Matroska file by running ffmpeg with gdigrab and feeding it raw
 * audio through named pipes from WASAPI microphone and loopback captures. Start prepares the pipes
 * and captures, builds the command line from the properties, launches ffmpeg, and waits for ffmpeg
 * to connect to each pipe before starting that capture. Pause and Resume suspend and resume the
 * whole process, and Resume pads the audio with silence for the paused time. Stop asks ffmpeg to
 * quit through standard input, closes the pipes, escalates to a kill if needed, and then releases
 * the captures. An exit that Stop did not request is reported through ScreenCaptureCommandFinished
 * with an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Xabe.FFmpeg;
using AbDefault;

namespace Schirmvideo.Win32Api
{
    public sealed class ScreenRecorder : IDisposable
    {
        /// <summary>
        /// Start waits this long after launch and then checks that ffmpeg is still alive, so an
        /// exit straight after startup becomes an exception from Start.
        /// </summary>
        private const int _startupGracePeriodMs = 250;
        /// <summary>
        /// Used only when there are no audio inputs: the wait after the first quit request before a
        /// second request is sent.
        /// </summary>
        private const int _gracefulShutdownTimeoutMs = 45000;
        private const int _shutdownRetryTimeoutMs = 15000;
        /// <summary>
        /// With audio inputs, the first wait is kept short, because ffmpeg may keep waiting on
        /// pipes that are still open.
        /// </summary>
        private const int _gracefulShutdownWithAudioTimeoutMs = 5000;
        private const int _pipeConnectionTimeoutMs = 5000;
        /// <summary>
        /// The time ffmpeg gets, after the audio pipes are closed, to read their end and finish the
        /// file.
        /// </summary>
        private const int _pipeEofTimeoutMs = 40000;
        private const int _processKillWaitMs = 2000;
        /// <summary>
        /// Loopback delivers no data while nothing plays; once nothing has been written for this
        /// long, each timer tick writes silence so the playback input keeps flowing.
        /// </summary>
        private const int _playbackSilenceThresholdMs = 500;
        /// <summary>
        /// Also sets the length of each silence block. For example, 384000 bytes per second × 200 /
        /// 1000 = 76800 bytes per tick.
        /// </summary>
        private const int _playbackSilenceCheckIntervalMs = 200;
        private const string _audioPipeThreadQueueSize = "1024";
        private const string _gdigrabRealTimeBufferSize = "512M";
        private const string _gdigrabThreadQueueSize = "4096";

        /// <summary>
        /// Ties one microphone capture to the pipe ffmpeg reads it from. CaptureStarted records
        /// whether StartRecording ran, so StopRecording is only called after it has.
        /// </summary>
        private sealed class MicrophonePipeCapture
        {
            public string PipeName;
            public NamedPipeServerStream Pipe;
            public WasapiCapture Capture;
            public bool CaptureStarted;

            public void HandleDataAvailable(object sender, WaveInEventArgs e)
            {
                // Samples that arrive before ffmpeg connects, or after the pipe is closed, are
                // dropped. Flush passes each buffer on at once.
                if (Pipe?.IsConnected == true)
                {
                    Pipe.Write(e.Buffer, 0, e.BytesRecorded);
                    Pipe.Flush();
                }
            }
        }

        /// <summary>
        /// Holds one entry per id in MicrophoneDeviceIds. Its order is the order of the ffmpeg
        /// inputs that follow the desktop input: 1, 2, and so on.
        /// </summary>
        private readonly List<MicrophonePipeCapture> _microphoneCaptures = new List<MicrophonePipeCapture>();
        private string _lastCommandLine;
        /// <summary>
        /// Overwritten by every stderr line from ffmpeg; it adds detail to startup failures and
        /// unexpected exits.
        /// </summary>
        private string _lastErrorMessage;
        private long _microphoneBytesWritten;
        private readonly Stopwatch _pauseStopwatch = new Stopwatch();
        /// <summary>
        /// Volatile because the capture and timer callbacks read it while Pause and Resume set it
        /// from another thread.
        /// </summary>
        private volatile bool _paused;
        private long _playbackBytesWritten;
        private WasapiLoopbackCapture _playbackCapture;
        private bool _playbackCaptureStarted;
        /// <summary>
        /// Environment.TickCount of the last loopback write. It is kept in a long so Interlocked
        /// can read and exchange it.
        /// </summary>
        private long _playbackLastWriteTicks;
        private NamedPipeServerStream _playbackPipe;
        private string _playbackPipeName;
        /// <summary>
        /// Bytes of silence per timer tick: one check interval of audio in the loopback format. A
        /// value of zero stops the timer from writing.
        /// </summary>
        private int _playbackSilenceFrameSize;
        private Timer _playbackSilenceTimer;
        private Process _process;
        /// <summary>
        /// Set by Stop so Process_Exited can tell a requested exit from an unexpected one.
        /// </summary>
        private bool _stopRequested;

        /// <summary>
        /// These suspend and resume every thread of a process by its handle; the returned status is
        /// not checked.
        /// </summary>
        [DllImport("ntdll.dll", SetLastError = true)]
        private static extern int NtSuspendProcess(IntPtr processHandle);

        [DllImport("ntdll.dll", SetLastError = true)]
        private static extern int NtResumeProcess(IntPtr processHandle);

        public event EventHandler<ScreenRecorderErrorEventArgs> OutputError;
        public event EventHandler ScreenCaptureCommandFinished;

        public int AudioBitrateKbps { get; set; } = 320;
        public int AudioSamplesPerSecond { get; set; } = 44100;
        public bool ApplyWaterMark { get; set; }
        public bool CaptureMouseCursor { get; set; } = true;
        public Rectangle CaptureRectangle { get; set; }
        public int FrameRate { get; set; } = 60;
        public bool IsRunning => _process != null && !_process.HasExited;
        public string LastCommandLine => _lastCommandLine;
        public string LastErrorMessage => _lastErrorMessage;
        /// <summary>
        /// Each id is passed to MMDeviceEnumerator.GetDevice; an empty list records no microphone.
        /// </summary>
        public List<string> MicrophoneDeviceIds { get; } = new List<string>();
        public string OutputScreenCaptureFileName { get; set; }
        /// <summary>
        /// The render device captured through loopback; null or whitespace means no playback audio.
        /// </summary>
        public string PlaybackDeviceId { get; set; }
        public int VideoBitrateKbps { get; set; } = 50000;
        public string WatermarkText { get; set; }

        /// <summary>
        /// Returns at once while ffmpeg is still running. Otherwise it resets the per-run state, so
        /// the recorder can be started again after a Stop.
        /// </summary>
        public void Start()
        {
            if (IsRunning)
            {
                return;
            }

            _stopRequested = false;
            _paused = false;
            _lastErrorMessage = null;
            _playbackBytesWritten = 0;
            _microphoneBytesWritten = 0;
            string executable;
            string arguments;
            try
            {
                // These run before BuildArguments, because the command line needs the pipe names
                // and wave formats they set up.
                PreparePlaybackCapture();
                PrepareMicrophoneCapture();
                EnsureOutputDirectoryExists();

                executable = ResolveFFmpegExecutable();
                arguments = BuildArguments();
            }
            catch
            {
                // Releases the pipes and captures made so far, so none of them reaches a later
                // Start.
                DisposeAudioCaptures();
                throw;
            }
            // Kept for LastCommandLine, so the exact command that was run can be logged or shown.
            _lastCommandLine = executable + " " + arguments;
            AbstractApplication.Log?.Info("Starting screen capture: " + _lastCommandLine);

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = executable,
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = ResolveApplicationDirectory()
            };
            // __COMPAT_LAYER is read by the Windows compatibility layer; HIGHDPIAWARE makes it
            // treat ffmpeg as DPI aware, so gdigrab works in physical pixels.
            startInfo.EnvironmentVariables["__COMPAT_LAYER"] = "HIGHDPIAWARE";

            // Releases the handle left by a previous, finished run before it is replaced.
            _process?.Dispose();
            _process = new Process
            {
                StartInfo = startInfo,
                EnableRaisingEvents = true
            };
            // Exited fires only because EnableRaisingEvents is set above.
            _process.ErrorDataReceived += Process_ErrorDataReceived;
            _process.Exited += Process_Exited;

            try
            {
                _process.Start();
                // Both output streams are drained asynchronously so ffmpeg never blocks on a full
                // buffer; only stderr lines are handled.
                _process.BeginErrorReadLine();
                _process.BeginOutputReadLine();
                // ffmpeg opens its inputs one after another in command-line order, so the pipes
                // are awaited in that same order: microphones first, playback last.
                ConnectMicrophonePipes();
                ConnectPlaybackPipe();
                // Catches an ffmpeg that connected to its inputs but exited right afterwards.
                EnsureProcessRunning();

                try
                {
                    // A failure to raise the priority is ignored, and recording goes on at the
                    // default priority.
                    _process.PriorityClass = ProcessPriorityClass.AboveNormal;
                }
                catch { }
            }
            catch (Exception ex)
            {
                // On any startup failure, the process and every audio object are torn down, and
                // the error is raised as OutputError and then rethrown.
                KillProcessIfRunning();
                DisposeAudioCaptures();
                OutputError?.Invoke(this, new ScreenRecorderErrorEventArgs(ex.Message));
                throw;
            }
        }

        private void EnsureProcessRunning()
        {
            // Blocks the calling thread for the whole grace period.
            Thread.Sleep(_startupGracePeriodMs);

            if (_process == null || _process.HasExited)
            {
                throw new InvalidOperationException(
                    string.Format("ffmpeg exited during startup (code {0}): {1}",
                        _process?.ExitCode, _lastErrorMessage));
            }
        }

        /// <summary>
        /// Stops the devices but leaves the pipes open, so ffmpeg does not yet see the end of its
        /// input while it handles the quit request.
        /// </summary>
        private void StopAudioFeeds()
        {
            if (_playbackCapture != null && _playbackCaptureStarted)
            {
                _playbackCapture.StopRecording();
                _playbackCaptureStarted = false;
            }

            foreach (MicrophonePipeCapture capture in _microphoneCaptures)
            {
                if (capture.CaptureStarted)
                {
                    capture.Capture.StopRecording();
                    capture.CaptureStarted = false;
                }
            }
        }

        /// <summary>
        /// Disposing a server end closes that pipe, and ffmpeg reads this as the end of that audio
        /// input. Errors from pipes that are already broken are ignored.
        /// </summary>
        private void CloseAudioPipes()
        {
            if (_playbackPipe != null)
            {
                try { _playbackPipe.Dispose(); }
                catch { }
                _playbackPipe = null;
            }

            foreach (MicrophonePipeCapture capture in _microphoneCaptures)
            {
                if (capture.Pipe != null)
                {
                    try { capture.Pipe.Dispose(); }
                    catch { }
                    capture.Pipe = null;
                }
            }
        }

        /// <summary>
        /// Shutdown escalates: quit request, then (with audio) closing the pipes, then a second
        /// quit request, then Kill. The waits add up to at most 5 + 40 + 15 + 2 = 62 s with audio
        /// and 45 + 15 + 2 = 62 s without.
        /// </summary>
        public void Stop()
        {
            if (_process == null)
            {
                return;
            }

            _stopRequested = true;

            try
            {
                if (!_process.HasExited)
                {
                    try
                    {
                        // A paused process is resumed first, because a suspended ffmpeg could
                        // neither read the quit request nor exit.
                        NtResumeProcess(_process.Handle);
                    }
                    catch { }

                    // Audio decides the path: ffmpeg keeps waiting on open pipes, so with audio
                    // inputs the pipes may have to be closed before it finishes.
                    bool hasAudioInputs = HasAudioInputs();
                    StopAudioFeeds();

                    if (hasAudioInputs)
                    {
                        RequestGracefulShutdown();
                        // If the quit request alone is not enough within 5 s, the pipes are closed
                        // next.
                        if (!WaitForProcessExit(_gracefulShutdownWithAudioTimeoutMs))
                        {
                            // Ensure Matroska muxer can finalize once every audio input has closed.
                            CloseAudioPipes();
                            if (!WaitForProcessExit(_pipeEofTimeoutMs))
                            {
                                AbstractApplication.Log?.Warn("ffmpeg did not exit after pipe EOF; retrying shutdown.");
                                RequestGracefulShutdown();
                                if (!WaitForProcessExit(_shutdownRetryTimeoutMs))
                                {
                                    AbstractApplication.Log?.Warn("ffmpeg did not exit gracefully; killing process (cache file may be unusable).");
                                    _process.Kill();
                                    // Waits briefly for the kill to take effect; the result is not
                                    // checked.
                                    _process.WaitForExit(_processKillWaitMs);
                                }
                            }
                        }
                    }
                    else
                    {
                        RequestGracefulShutdown();
                        if (!WaitForProcessExit(_gracefulShutdownTimeoutMs))
                        {
                            AbstractApplication.Log?.Warn("ffmpeg did not exit after quit request; retrying shutdown.");
                            RequestGracefulShutdown();
                            if (!WaitForProcessExit(_shutdownRetryTimeoutMs))
                            {
                                AbstractApplication.Log?.Warn("ffmpeg did not exit gracefully; killing process (cache file may be unusable).");
                                _process.Kill();
                                _process.WaitForExit(_processKillWaitMs);
                            }
                        }
                    }
                }
                else
                {
                    // Only logged here; the exit was already reported by Process_Exited when it
                    // happened, because _stopRequested was still false.
                    AbstractApplication.Log?.Warn(
                        string.Format("ffmpeg already exited before stop (code {0}): {1}",
                            _process.ExitCode, _lastErrorMessage));
                }
            }
            catch (InvalidOperationException)
            {
                // Errors from the process, such as a failing Kill or a handle that can no longer
                // be used, end Stop quietly; the finally block still releases the audio.
                return;
            }
            catch (Win32Exception)
            {
                return;
            }
            finally
            {
                // Runs on every path past the null check, including the returns in the catch
                // blocks.
                DisposeAudioCaptures();
            }
        }

        /// <summary>
        /// True when loopback or at least one microphone was prepared for this run.
        /// </summary>
        private bool HasAudioInputs()
        {
            return _playbackCapture != null || _microphoneCaptures.Count > 0;
        }

        /// <summary>
        /// A missing process counts as already exited.
        /// </summary>
        private bool WaitForProcessExit(int timeoutMs)
        {
            if (_process == null)
            {
                return true;
            }

            return _process.WaitForExit(timeoutMs);
        }

        /// <summary>
        /// ffmpeg treats q on standard input as a request to stop and finalise the output. A closed
        /// or broken stdin is ignored, and the caller's waits and kill then end the process.
        /// </summary>
        private void RequestGracefulShutdown()
        {
            try
            {
                StreamWriter standardInput = _process.StandardInput;
                if (standardInput == null)
                {
                    return;
                }

                standardInput.Write("q");
                standardInput.WriteLine();
                standardInput.Flush();
            }
            catch (InvalidOperationException) { }
            catch (IOException) { }
        }

        /// <summary>
        /// Stop is only called for a live process. Its errors are swallowed, so the captures and
        /// the process handle are always released.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_process != null && !_process.HasExited)
                {
                    Stop();
                }
            }
            catch
            {
            }
            finally
            {
                DisposeAudioCaptures();
                _process?.Dispose();
                _process = null;
            }
        }

        public void Pause()
        {
            if (_process == null || _process.HasExited)
            {
                return;
            }

            // The audio feeds drop their samples from here on instead of blocking on pipes that
            // the suspended ffmpeg does not read; Resume fills the paused time with silence.
            _paused = true;
            // Restart times this pause alone; Resume reads the elapsed time to size the silence.
            _pauseStopwatch.Restart();
            // Suspends every thread of ffmpeg. gdigrab stamps its frames with the wall clock, so
            // the paused time shows as the last frame held.
            NtSuspendProcess(_process.Handle);
        }

        public void Resume()
        {
            if (_process == null || _process.HasExited)
            {
                return;
            }

            NtResumeProcess(_process.Handle);
            if (_paused)
            {
                // Each audio input gets silence as long as the pause before its samples flow
                // again, so the audio keeps step with the video.
                TimeSpan pausedTime = _pauseStopwatch.Elapsed;
                foreach (MicrophonePipeCapture capture in _microphoneCaptures)
                {
                    // capture.Pipe may be null after CloseAudioPipes; WriteSilence then returns
                    // without writing.
                    WriteSilence(capture.Pipe, capture.Capture.WaveFormat, pausedTime);
                }

                if (_playbackCapture != null)
                {
                    WriteSilence(_playbackPipe, _playbackCapture.WaveFormat, pausedTime);
                }

                // Cleared only after the silence is written, so live samples arriving in the
                // meantime are still dropped rather than mixed into it.
                _paused = false;
            }
        }

        /// <summary>
        /// Writes zero bytes for the given time, one second of audio at a time so that no write
        /// splits a sample frame; a pipe that is gone or broken is left as it is.
        /// </summary>
        private static void WriteSilence(NamedPipeServerStream pipe, WaveFormat waveFormat, TimeSpan duration)
        {
            if (pipe?.IsConnected != true)
            {
                return;
            }

            byte[] second = new byte[waveFormat.AverageBytesPerSecond];
            // Counting whole frames keeps the byte count aligned. For example, 2.5 s at 48000 Hz
            // stereo float (BlockAlign 8) is 120000 frames, or 960000 bytes, written as 384000 +
            // 384000 + 192000.
            long bytes = (long)(duration.TotalSeconds * waveFormat.SampleRate) * waveFormat.BlockAlign;
            try
            {
                for (; bytes > 0; bytes -= second.Length)
                {
                    // Math.Min trims the last write to the bytes that are left.
                    pipe.Write(second, 0, (int)Math.Min(bytes, second.Length));
                }

                pipe.Flush();
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when ffmpeg ends. A requested stop finishes with no
        /// exception; otherwise the exit code and the last stderr line go into an
        /// InvalidOperationException passed in the event args.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            Exception applicationException = null;

            if (!_stopRequested)
            {
                string suffix = string.IsNullOrWhiteSpace(_lastErrorMessage)
                    ? string.Empty
                    : ": " + _lastErrorMessage;
                // -1 is reported when _process is already null.
                int exitCode = _process?.ExitCode ?? -1;

                // An exit code of 0 without a Stop still counts as unexpected; only the message
                // differs.
                applicationException = exitCode != 0
                    ? new InvalidOperationException(
                        string.Format("ffmpeg exited unexpectedly with code {0}{1}", exitCode, suffix))
                    : new InvalidOperationException("ffmpeg exited unexpectedly during recording" + suffix);
            }

            ScreenCaptureCommandFinished?.Invoke(this, new ScreenRecorderCommandFinishedEventArgs(applicationException));
        }

        private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data))
            {
                return;
            }

            // Every stderr line overwrites this, not only error lines, so it holds ffmpeg's most
            // recent output line.
            _lastErrorMessage = e.Data;

            // Only lines that contain "error", in any case, become OutputError events; this runs
            // on the process's reader thread.
            if (e.Data.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OutputError?.Invoke(this, new ScreenRecorderErrorEventArgs(e.Data));
            }
        }

        /// <summary>
        /// With no directory set, the bare name is returned and Process.Start does the lookup.
        /// Otherwise the first file whose name without extension matches, ignoring case, is used
        /// (Foo matches foo.EXE), falling back to the bare name.
        /// </summary>
        internal static string ResolveFFmpegExecutable()
        {
            if (string.IsNullOrWhiteSpace(FFbase.FFmpegDir))
            {
                return FFbase.FFmpegExecutableName;
            }

            DirectoryInfo baseDirectory = new DirectoryInfo(FFbase.FFmpegDir);
            return baseDirectory.GetFiles()
                                .FirstOrDefault(x => Path.GetFileNameWithoutExtension(x.Name)
                                                         .Equals(FFbase.FFmpegExecutableName, StringComparison.OrdinalIgnoreCase))
                                ?.FullName
                   ?? FFbase.FFmpegExecutableName;
        }

        /// <summary>
        /// The order of inputs fixes ffmpeg's stream indexes: 0 is the desktop, then one input per
        /// microphone, then playback last.
        /// </summary>
        private string BuildArguments()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("-f gdigrab ");
            builder.Append("-thread_queue_size " + _gdigrabThreadQueueSize + " ");
            builder.Append("-rtbufsize " + _gdigrabRealTimeBufferSize + " ");
            builder.Append(string.Format("-draw_mouse {0} ", CaptureMouseCursor ? 1 : 0));
            builder.Append(string.Format("-framerate {0} ", FrameRate));
            builder.Append(string.Format("-offset_x {0} -offset_y {1} ", CaptureRectangle.X, CaptureRectangle.Y));

            builder.Append(string.Format("-video_size {0}x{1} ", CaptureRectangle.Width, CaptureRectangle.Height));
            builder.Append("-i desktop ");

            foreach (MicrophonePipeCapture capture in _microphoneCaptures)
            {
                WaveFormat waveFormat = capture.Capture.WaveFormat;
                builder.Append(string.Format(
                    "-f {0} -ar {1} -ac {2} ",
                    GetFfmpegSampleFormat(waveFormat),
                    waveFormat.SampleRate,
                    waveFormat.Channels));
                builder.Append("-thread_queue_size " + _audioPipeThreadQueueSize + " ");
                // \\.\pipe\ followed by the name is the local path of the named pipe created in
                // PrepareMicrophoneCapture.
                builder.Append("-i \"\\\\.\\pipe\\" + capture.PipeName + "\" ");
            }

            if (_playbackPipe != null)
            {
                // Loopback is always declared as f32le, while microphone formats come from
                // GetFfmpegSampleFormat.
                builder.Append(string.Format(
                    "-f f32le -ar {0} -ac {1} ",
                    _playbackCapture.WaveFormat.SampleRate,
                    _playbackCapture.WaveFormat.Channels));
                builder.Append("-thread_queue_size " + _audioPipeThreadQueueSize + " ");
                builder.Append("-i \"\\\\.\\pipe\\" + _playbackPipeName + "\" ");
            }

            int audioInputCount = _microphoneCaptures.Count + (_playbackPipe != null ? 1 : 0);
            // Several inputs are mixed into one track; for example, two microphones plus playback
            // give amix=inputs=3, and duration=longest runs until the last input ends. A single
            // input is mapped directly as input 1.
            if (audioInputCount > 1)
            {
                builder.Append(string.Format(
                    "-filter_complex amix=inputs={0}:duration=longest[aout] ",
                    audioInputCount));
                builder.Append("-map 0:v -map [aout] ");
            }
            else if (audioInputCount == 1)
            {
                builder.Append("-map 0:v -map 1:a ");
            }

            if (ApplyWaterMark && !string.IsNullOrWhiteSpace(WatermarkText))
            {
                // Draws a half-transparent band near the top and scrolls the text across it. x
                // stays at w for 2 s, then the text crosses w+tw every 9 s and repeats; \, escapes
                // the commas inside the expression.
                string watermarkFilter =
                    "drawbox=color=white@0.5:width=iw:height=50:y=(ih*0.05-15):t=fill,drawtext=fontfile=Assets/Fonts/OpenSans-Regular.ttf:text='"
                    + EscapeWatermarkText(WatermarkText)
                    + "':fontsize=30:fontcolor=black@0.8:x=w-mod(max(t-2\\,0)*(w+tw)/9\\,(w+tw)):y=h*0.05";
                builder.Append($"-vf \"{watermarkFilter}\" ");
            }

            // Video is always encoded with x264, and -r sets the output rate to FrameRate as well.
            builder.Append(string.Format(
                    "-c:v libx264 -preset ultrafast -tune zerolatency -threads 0 -pix_fmt yuv420p -b:v {0}k -r {1} ",
                    VideoBitrateKbps, FrameRate));

            if (audioInputCount > 0)
            {
                // AAC options are added only when there is at least one audio input, since there
                // is otherwise no audio stream.
                builder.Append(string.Format(
                    "-c:a aac -b:a {0}k -ar {1} ",
                    AudioBitrateKbps, AudioSamplesPerSecond));
            }

            // -y overwrites an existing file, and -flush_packets 1 writes each packet out as it is
            // muxed.
            builder.Append("-y ");
            builder.Append("-flush_packets 1 ");
            builder.Append("-f matroska ");
            builder.Append("\"" + OutputScreenCaptureFileName + "\"");

            return builder.ToString();
        }

        private static string EscapeWatermarkText(string text)
        {
            // Quotes would end the filter text or the command-line argument.
            return text.Replace("\"", "\u201D").Replace("'", "\u2019");
        }

        /// <summary>
        /// ffmpeg runs in the folder two levels above FFmpegDir, so C:\a\b\c gives C:\a. The
        /// watermark's relative font path is resolved from there. Null keeps the current directory.
        /// </summary>
        private static string ResolveApplicationDirectory()
        {
            if (string.IsNullOrWhiteSpace(FFbase.FFmpegDir))
            {
                return null;
            }

            DirectoryInfo parentDirectory = Directory.GetParent(FFbase.FFmpegDir);
            return parentDirectory?.Parent?.FullName;
        }

        private void KillProcessIfRunning()
        {
            try
            {
                if (_process != null && !_process.HasExited)
                {
                    _process.Kill();
                    _process.WaitForExit(_processKillWaitMs);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates only the parent folder; a bare file name or a folder that already exists needs
        /// nothing.
        /// </summary>
        private void EnsureOutputDirectoryExists()
        {
            if (string.IsNullOrWhiteSpace(OutputScreenCaptureFileName))
            {
                return;
            }

            string directory = Path.GetDirectoryName(OutputScreenCaptureFileName);
            if (string.IsNullOrWhiteSpace(directory) || Directory.Exists(directory))
            {
                return;
            }

            Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// IEEE float maps to f32le and 16-bit PCM to s16le; any other format is also declared as
        /// f32le.
        /// </summary>
        private static string GetFfmpegSampleFormat(WaveFormat waveFormat)
        {
            if (waveFormat.Encoding == WaveFormatEncoding.IeeeFloat)
            {
                return "f32le";
            }

            if (waveFormat.Encoding == WaveFormatEncoding.Pcm && waveFormat.BitsPerSample == 16)
            {
                return "s16le";
            }

            return "f32le";
        }

        private void TrackMicrophoneBytes(int bytesRecorded)
        {
            if (bytesRecorded > 0)
            {
                // Interlocked because callbacks from several microphones can add at the same time.
                Interlocked.Add(ref _microphoneBytesWritten, bytesRecorded);
            }
        }

        private void PrepareMicrophoneCapture()
        {
            foreach (string microphoneDeviceId in MicrophoneDeviceIds)
            {
                // A new GUID per run keeps pipe names from clashing between runs and between
                // recorders.
                string pipeName = "ScreenVideoMic-" + Guid.NewGuid().ToString("N");
                NamedPipeServerStream pipe = new NamedPipeServerStream(
                    pipeName,
                    PipeDirection.Out,
                    1,
                    PipeTransmissionMode.Byte,
                    PipeOptions.WriteThrough);

                using MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                // The enumerator is disposed at the end of each pass, while the device's capture
                // stays in use.
                WasapiCapture capture = new WasapiCapture(enumerator.GetDevice(microphoneDeviceId));
                MicrophonePipeCapture micCapture = new MicrophonePipeCapture
                {
                    PipeName = pipeName,
                    Pipe = pipe,
                    Capture = capture
                };
                // While paused, samples are discarded rather than written, so no write blocks on
                // the suspended ffmpeg.
                capture.DataAvailable += (sender, e) =>
                {
                    if (_paused)
                    {
                        return;
                    }

                    micCapture.HandleDataAvailable(sender, e);
                    TrackMicrophoneBytes(e.BytesRecorded);
                };
                _microphoneCaptures.Add(micCapture);
            }
        }

        private void ConnectMicrophonePipes()
        {
            foreach (MicrophonePipeCapture capture in _microphoneCaptures)
            {
                // Waits up to 5 s for ffmpeg to open this pipe; recording on the device starts
                // only after that.
                if (!capture.Pipe.WaitForConnectionAsync().Wait(_pipeConnectionTimeoutMs))
                {
                    throw new TimeoutException("FFmpeg did not connect to a microphone audio stream.");
                }

                capture.Capture.StartRecording();
                capture.CaptureStarted = true;
            }
        }

        private void DisposeMicrophoneCaptures()
        {
            foreach (MicrophonePipeCapture capture in _microphoneCaptures)
            {
                if (capture.Capture != null)
                {
                    capture.Capture.DataAvailable -= capture.HandleDataAvailable;
                    if (capture.CaptureStarted)
                    {
                        capture.Capture.StopRecording();
                    }

                    capture.Capture.Dispose();
                }

                capture.Pipe?.Dispose();
            }

            // Emptied so the next Start prepares a fresh set.
            _microphoneCaptures.Clear();
        }

        /// <summary>
        /// Called on every failure path in Start, at the end of Stop and from Dispose. Repeated
        /// calls do no harm, because each part clears or nulls what it released.
        /// </summary>
        private void DisposeAudioCaptures()
        {
            DisposeMicrophoneCaptures();
            DisposePlaybackCapture();
        }

        // -------------------------------------------------------------------------
        // Playback (loopback) audio — optional
        // -------------------------------------------------------------------------

        private void PreparePlaybackCapture()
        {
            if (string.IsNullOrWhiteSpace(PlaybackDeviceId))
            {
                return;
            }

            _playbackPipeName = "ScreenVideoPlayback-" + Guid.NewGuid().ToString("N");
            _playbackPipe = new NamedPipeServerStream(
                _playbackPipeName,
                PipeDirection.Out,
                1,
                PipeTransmissionMode.Byte,
                PipeOptions.WriteThrough);

            using MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
            MMDevice device = enumerator.GetDevice(PlaybackDeviceId);
            _playbackCapture = new WasapiLoopbackCapture(device);
            _playbackCapture.DataAvailable += PlaybackCapture_DataAvailable;
            int bytesPerSecond = _playbackCapture.WaveFormat.AverageBytesPerSecond;
            // Integer arithmetic: 384000 × 200 / 1000 = 76800 bytes, exactly 200 ms of audio at
            // that format.
            _playbackSilenceFrameSize = bytesPerSecond * _playbackSilenceCheckIntervalMs / 1000;
        }

        private void ConnectPlaybackPipe()
        {
            if (_playbackPipe == null)
            {
                return;
            }

            if (!_playbackPipe.WaitForConnectionAsync().Wait(_pipeConnectionTimeoutMs))
            {
                throw new TimeoutException("FFmpeg did not connect to the playback audio stream.");
            }
            _playbackCapture.StartRecording();
            _playbackCaptureStarted = true;
            // The silence clock starts now, so the timer waits a full threshold before its first
            // silence.
            _playbackLastWriteTicks = Environment.TickCount;
            // First tick after one interval, then one every interval, on thread-pool threads.
            _playbackSilenceTimer = new Timer(
                PlaybackSilenceTimer_Tick,
                null,
                _playbackSilenceCheckIntervalMs,
                _playbackSilenceCheckIntervalMs);
        }

        private void PlaybackSilenceTimer_Tick(object state)
        {
            if (_playbackPipe?.IsConnected != true || _playbackSilenceFrameSize <= 0 || _paused)
            {
                return;
            }

            // The int subtraction stays correct across a TickCount wrap. For example, a last write
            // at 1000 and a current count of 1700 give 700 ≥ 500, so one block of silence is
            // written.
            if (Environment.TickCount - (int)Interlocked.Read(ref _playbackLastWriteTicks) < _playbackSilenceThresholdMs)
            {
                return;
            }

            try
            {
                byte[] silence = new byte[_playbackSilenceFrameSize];
                _playbackPipe.Write(silence, 0, silence.Length);
                _playbackPipe.Flush();
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void PlaybackCapture_DataAvailable(object sender, WaveInEventArgs e)
        {
            if (_playbackPipe?.IsConnected == true && !_paused)
            {
                _playbackPipe.Write(e.Buffer, 0, e.BytesRecorded);
                _playbackPipe.Flush();

                if (e.BytesRecorded > 0)
                {
                    Interlocked.Add(ref _playbackBytesWritten, e.BytesRecorded);
                    // Each real write resets the silence clock, so the timer writes nothing while
                    // audio plays.
                    Interlocked.Exchange(ref _playbackLastWriteTicks, Environment.TickCount);
                }
            }
        }

        /// <summary>
        /// The timer is disposed first so no further ticks are scheduled. The fields are reset so a
        /// later Start without playback finds no pipe or frame size left over.
        /// </summary>
        private void DisposePlaybackCapture()
        {
            _playbackSilenceTimer?.Dispose();
            _playbackSilenceTimer = null;

            if (_playbackCapture != null)
            {
                _playbackCapture.DataAvailable -= PlaybackCapture_DataAvailable;
                if (_playbackCaptureStarted)
                {
                    _playbackCapture.StopRecording();
                }
                _playbackCapture.Dispose();
                _playbackCapture = null;
            }

            _playbackPipe?.Dispose();
            _playbackPipe = null;
            _playbackPipeName = null;
            _playbackCaptureStarted = false;
            _playbackSilenceFrameSize = 0;
        }
    }
}
