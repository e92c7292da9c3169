// Stands in for Xabe.FFmpeg: IConversion and Conversion, which build an ffmpeg command line and run
// ffmpeg with it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xabe.FFmpeg.Enums;

namespace Xabe.FFmpeg;

/// <summary>
///     Progress of a running conversion: the output time reached and the length of the input.
/// </summary>
public delegate void ConversionProgressEventHandler(TimeSpan duration, TimeSpan totalLength);

public interface IConversion {
    /// <summary>
    ///     Raised with each line ffmpeg writes to stderr.
    /// </summary>
    event DataReceivedEventHandler OnDataReceived;

    event ConversionProgressEventHandler OnProgress;

    IConversion SetInput(string input);

    IConversion SetOutput(string output);

    IConversion SetVideo(VideoCodec codec, int bitrateKbps);

    IConversion SetSpeed(Speed speed);

    IConversion SetFrameRate(int frameRate);

    IConversion UseMultiThread(bool multiThread);

    /// <summary>
    ///     Adds raw ffmpeg arguments, placed after the other options in the order added.
    /// </summary>
    IConversion AddParameter(string parameter);

    IConversion SetAudio(AudioCodec codec, AudioQuality quality);

    /// <summary>
    ///     The ffmpeg arguments.
    /// </summary>
    string Build();

    /// <summary>
    ///     Runs ffmpeg; true when it exits with code 0. Cancellation ends ffmpeg and gives false.
    /// </summary>
    Task<bool> Start(CancellationToken cancellationToken);
}

public class Conversion : IConversion {
    private static readonly Regex _timeRegex = new(@"time=(-?)(\d+):(\d+):(\d+(?:\.\d+)?)");

    private readonly List<string> _parameters = new();
    private string _input;
    private string _output;
    private VideoCodec? _videoCodec;
    private int _videoBitrate;
    private Speed? _speed;
    private int? _frameRate;
    private bool? _multiThread;
    private AudioCodec? _audioCodec;
    private AudioQuality _audioQuality;

    public event DataReceivedEventHandler OnDataReceived;

    public event ConversionProgressEventHandler OnProgress;

    public IConversion SetInput(string input) {
        _input = input;
        return this;
    }

    public IConversion SetOutput(string output) {
        _output = output;
        return this;
    }

    public IConversion SetVideo(VideoCodec codec, int bitrateKbps) {
        _videoCodec = codec;
        _videoBitrate = bitrateKbps;
        return this;
    }

    public IConversion SetSpeed(Speed speed) {
        _speed = speed;
        return this;
    }

    public IConversion SetFrameRate(int frameRate) {
        _frameRate = frameRate;
        return this;
    }

    public IConversion UseMultiThread(bool multiThread) {
        _multiThread = multiThread;
        return this;
    }

    public IConversion AddParameter(string parameter) {
        _parameters.Add(parameter);
        return this;
    }

    public IConversion SetAudio(AudioCodec codec, AudioQuality quality) {
        _audioCodec = codec;
        _audioQuality = quality;
        return this;
    }

    public string Build() {
        var args = new List<string> { $"-i \"{_input}\"" };

        if (_videoCodec != null) args.Add($"-c:v {VideoEncoder(_videoCodec.Value)} -b:v {_videoBitrate}k");
        // Only x264 knows these presets; other encoders would warn about an unused option.
        if (_speed != null && _videoCodec == VideoCodec.h264) args.Add("-preset " + _speed.Value.ToString().ToLowerInvariant());
        if (_frameRate != null) args.Add("-r " + _frameRate.Value);
        if (_multiThread != null) args.Add("-threads " + (_multiThread.Value ? Environment.ProcessorCount : 1));
        args.AddRange(_parameters);
        args.Add(_audioCodec == null
            ? "-an"
            : $"-c:a {(_audioCodec == AudioCodec.vorbis ? "libvorbis" : "aac")} -b:a {(int)_audioQuality}k");
        args.Add($"-y \"{_output}\"");

        return string.Join(" ", args);
    }

    public async Task<bool> Start(CancellationToken cancellationToken) {
        TimeSpan totalLength = MediaInfo.Analyse(_input).Duration;

        using var process = new Process {
            StartInfo = new ProcessStartInfo(FFbase.ResolveFFmpegExecutable(), Build()) {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            }
        };
        process.ErrorDataReceived += (_, e) => {
            if (e.Data == null) return;

            OnDataReceived?.Invoke(this, e);

            Match match = _timeRegex.Match(e.Data);
            if (match.Success) OnProgress?.Invoke(ParseTime(match), totalLength);
        };

        process.Start();
        process.BeginErrorReadLine();

        using (cancellationToken.Register(() => Kill(process))) {
            // WaitForExit without a timeout also waits until all stderr lines are raised.
            await Task.Run(() => process.WaitForExit());
        }

        return !cancellationToken.IsCancellationRequested && process.ExitCode == 0;
    }

    private static void Kill(Process process) {
        try {
            process.Kill();
        } catch (InvalidOperationException) {
            // ffmpeg has already exited.
        } catch (Win32Exception) {
            // ffmpeg is exiting.
        }
    }

    private static TimeSpan ParseTime(Match match) {
        TimeSpan time = TimeSpan.FromHours(int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture))
                        + TimeSpan.FromMinutes(int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture))
                        + TimeSpan.FromSeconds(double.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture));
        return match.Groups[1].Value == "-" ? time.Negate() : time;
    }

    private static string VideoEncoder(VideoCodec codec) {
        switch (codec) {
            case VideoCodec.vp9: return "libvpx-vp9";
            case VideoCodec.mpeg2video: return "mpeg2video";
            default: return "libx264";
        }
    }
}
