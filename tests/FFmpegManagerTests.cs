/*
 * A class fixture builds four small media files once in a temporary folder: a 320x240 clip at
 * 30000/1001 fps without audio, a 25 fps clip with a sine audio track, an audio-only file and a
 * zero-byte file. xUnit constructs it before the first test of FFmpegManagerTests, hands the same
 * instance to every test and disposes it afterwards, which deletes the folder. The tests then
 * check what FFmpegManager reads from these files, and the sizes it gives for capture rectangles.
 * The constructor needs an ffmpeg on PATH.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Schirmvideo.Helper;
using Xunit;

namespace Schirmvideo.Tests;

/// <summary>
/// Small media files made once per test class with ffmpeg from PATH, in a temporary folder.
/// </summary>
public sealed class MediaFiles : IDisposable {
    /// <summary>
    /// CreateTempSubdirectory picks a new unique folder with this prefix, so concurrent test runs
    /// do not overwrite each other's files.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("sv-tests-").FullName;
    public string Silent => Path.Combine(Folder, "silent.mp4");
    public string WithAudio => Path.Combine(Folder, "audio.mkv");
    public string AudioOnly => Path.Combine(Folder, "sine.mka");
    public string Empty => Path.Combine(Folder, "empty.mp4");
    /// <summary>
    /// Never created, so in the new folder this path cannot exist.
    /// </summary>
    public string Missing => Path.Combine(Folder, "missing.mp4");

    public MediaFiles() {
        // 29.97 fps, so that reading the rate also checks the rounding.
        Ffmpeg($"-f lavfi -i testsrc=duration=1:size=320x240:rate=30000/1001 \"{Silent}\"");
        // With two inputs, ffmpeg's default stream selection puts the video and the audio stream
        // together in the one output.
        Ffmpeg($"-f lavfi -i testsrc=duration=1:size=320x240:rate=25 -f lavfi -i sine=duration=1 \"{WithAudio}\"");
        Ffmpeg($"-f lavfi -i sine=duration=1 \"{AudioOnly}\"");
        // The file exists but holds nothing, so reading it has to fail on the content rather than
        // on a missing path.
        File.WriteAllBytes(Empty, Array.Empty<byte>());
    }

    private static void Ffmpeg(string arguments) {
        using Process process = Process.Start(new ProcessStartInfo("ffmpeg", "-hide_banner -loglevel error -y " + arguments) {
            UseShellExecute = false
        });
        // A non-zero exit throws, so a broken ffmpeg fails the fixture instead of producing
        // misleading assertion failures.
        process.WaitForExit();
        if (process.ExitCode != 0) throw new InvalidOperationException("ffmpeg failed: " + arguments);
    }

    public void Dispose() { Directory.Delete(Folder, true); }
}

public class FFmpegManagerTests(MediaFiles files) : IClassFixture<MediaFiles> {

    [Fact]
    public void FrameRateIsRoundedAndSizeIsReadFromTheFile() {
        // 30000/1001 is about 29.97, and truncating would give 29, so the expected 30 requires
        // rounding to the nearest whole rate.
        Assert.Equal(30, FFmpegManager.TryGetFrameRate(null, files.Silent));

        var size = FFmpegManager.TryGetVideoSize(null, FFmpegManager.CreateMediaInfo(null, files.Silent));
        Assert.Equal((320, 240), (size.Width, size.Height));
    }

    [Fact]
    public void AudioFormatIsNullOnlyWithoutAnAudioTrack() {
        Assert.Null(FFmpegManager.TryGetMediaProperties(null, files.Silent).AudioFormat);
        Assert.NotNull(FFmpegManager.TryGetMediaProperties(null, files.WithAudio).AudioFormat);
    }

    [Fact]
    public void FileWithoutVideoGivesNoSize() {
        // Lets the save window fall back to the capture area.
        Assert.Null(FFmpegManager.TryGetVideoSize(null, FFmpegManager.CreateMediaInfo(null, files.AudioOnly)));
    }

    [Fact]
    public void MissingOrEmptyFileGivesNull() {
        Assert.Null(FFmpegManager.CreateMediaInfo(null, files.Missing));
        Assert.Null(FFmpegManager.TryGetMediaProperties(null, files.Empty));
        Assert.Null(FFmpegManager.TryGetFrameRate(null, files.Empty));
    }

    [Fact]
    public void CaptureAreaGivesSizeUnlessEmpty() {
        Assert.Null(FFmpegManager.TryGetVideoSizeFromCaptureArea(null, new Rectangle(0, 0, 0, 600)));
        Assert.Null(FFmpegManager.TryGetVideoSizeFromCaptureArea(null, new Rectangle(0, 0, 800, 0)));

        // The offset 100,50 does not appear in the expected size; only width and height count.
        var size = FFmpegManager.TryGetVideoSizeFromCaptureArea(null, new Rectangle(100, 50, 800, 600));
        Assert.Equal((800, 600), (size.Width, size.Height));
    }
}
