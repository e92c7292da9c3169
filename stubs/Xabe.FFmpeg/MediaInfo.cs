// Stands in for Xabe.FFmpeg: IMediaInfo and MediaInfo, reading a media file with ffprobe through
// FFMpegCore.
using System.IO;
using FFMpegCore;
using Xabe.FFmpeg.Model;

namespace Xabe.FFmpeg;

public interface IMediaInfo {
    FileInfo FileInfo { get; }

    MediaProperties Properties { get; }
}

/// <summary>
///     Probes the file on construction; a missing, empty or non-media file throws.
/// </summary>
public class MediaInfo : IMediaInfo {
    public MediaInfo(string path) {
        FileInfo = new FileInfo(path);
        if (!FileInfo.Exists) throw new FileNotFoundException("Media file not found", path);

        IMediaAnalysis analysis = Analyse(path);
        Properties = new MediaProperties {
            FrameRate = analysis.PrimaryVideoStream?.FrameRate ?? 0,
            Width = analysis.PrimaryVideoStream?.Width ?? 0,
            Height = analysis.PrimaryVideoStream?.Height ?? 0,
            VideoFormat = analysis.PrimaryVideoStream?.CodecName,
            AudioFormat = analysis.PrimaryAudioStream?.CodecName
        };
    }

    public FileInfo FileInfo { get; }

    public MediaProperties Properties { get; }

    /// <summary>
    ///     Runs ffprobe from FFbase.FFmpegDir when it holds one, else from PATH.
    /// </summary>
    internal static IMediaAnalysis Analyse(string path) {
        string folder = FFbase.FFmpegDir;
        bool hasProbe = !string.IsNullOrEmpty(folder) && Directory.Exists(folder) && Directory.GetFiles(folder, "ffprobe*").Length > 0;
        return FFProbe.Analyse(path, new FFOptions { BinaryFolder = hasProbe ? folder : "" });
    }
}
