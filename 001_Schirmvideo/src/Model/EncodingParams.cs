using System.IO;
using System.Text;

namespace Schirmvideo.Model;

/// <summary>
///     Parameters for encoding the cache video file of the recording session.
/// </summary>
public class EncodingParams {
    /// <summary>
    ///     If true, a watermark will be applied to the video.
    /// </summary>
    public bool ApplyWaterMark { get; set; }

    /// <summary>
    ///     If checked, the aspect ratio of the original resolution will be kept when scaling.
    /// </summary>
    public bool KeepAspectRatio { get; set; }

    /// <summary>
    ///     If true, the computer will be shut down when the video is done.
    /// </summary>
    public bool ShutdownComputer { get; set; }

    /// <summary>
    ///     The resolution of the recorded video.
    /// </summary>
    public EncodingResolution Resolution { get; set; }

    /// <summary>
    ///     The frames per second.
    /// </summary>
    public int FramesPerSecond { get; set; }

    /// <summary>
    ///     The extension for the recording.
    ///     (without any dots)
    /// </summary>
    public string Extension { get; set; }

    /// <summary>
    ///     The directory to which the video should be saved in the end.
    /// </summary>
    public string OutputDirectory { get; set; }

    /// <summary>
    ///     The name of the video.
    /// </summary>
    public string OutputFileName { get; set; }

    /// <summary>
    ///     The full path of the output video.
    /// </summary>
    public string OutputFullPath => Path.Combine(OutputDirectory, OutputFileName);

    /// <summary>
    ///     The source video.
    /// </summary>
    public string InputPath { get; set; }

    /// <summary>
    /// Builds a multi-line diagnostic summary; the watermark line appears only when it is enabled.
    /// </summary>
    public override string ToString() {
        StringBuilder str = new();

        if (ApplyWaterMark) str.AppendLine("ApplyWaterMark: " + ApplyWaterMark);
        str.AppendLine("Resolution: " + Resolution);
        str.AppendLine("Extension: " + Extension);
        str.AppendLine("FPS: " + FramesPerSecond);
        str.AppendLine("KeepAspectRatio: " + KeepAspectRatio);
        str.AppendLine("Shutdown Computer: " + ShutdownComputer);

        // Each file system check is wrapped separately so a bad or null path only turns its own
        // line into "N/A" instead of failing the whole summary.
        try {
            str.AppendLine("OutputDirectory: " + OutputDirectory + " (" + Directory.Exists(OutputDirectory) + ")");
        } catch {
            str.AppendLine("OutputDirectory: N/A");
        }

        try {
            // OutputFullPath combines directory and file name, so a null part throws here and
            // lands in the catch.
            str.AppendLine("OutputFileName: " + OutputFileName + " (" + File.Exists(OutputFullPath) + ")");
        } catch {
            str.AppendLine("OutputFileName: N/A");
        }

        try {
            str.AppendLine("InputPath: " + InputPath + " (" + File.Exists(InputPath) + ")");
        } catch {
            str.AppendLine("InputPath: N/A");
        }

        return str.ToString();
    }
}
