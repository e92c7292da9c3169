// Stands in for Xabe.FFmpeg: MediaProperties, the values ffprobe reports for a media file.
namespace Xabe.FFmpeg.Model;

public class MediaProperties {
    /// <summary>
    ///     Frames per second of the first video stream; 0 without one.
    /// </summary>
    public double FrameRate { get; internal set; }

    public int Width { get; internal set; }

    public int Height { get; internal set; }

    /// <summary>
    ///     Codec name of the first video stream, e.g. "h264".
    /// </summary>
    public string VideoFormat { get; internal set; }

    /// <summary>
    ///     Codec name of the first audio stream; null when the file has no audio.
    /// </summary>
    public string AudioFormat { get; internal set; }
}
