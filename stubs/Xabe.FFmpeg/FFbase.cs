// Stands in for Xabe.FFmpeg: FFbase, where the program sets the folder of ffmpeg and ffprobe.
using System;
using System.IO;
using System.Linq;

namespace Xabe.FFmpeg;

/// <summary>
///     Where ffmpeg and ffprobe are found.
/// </summary>
public static class FFbase {
    /// <summary>
    ///     Folder holding ffmpeg and ffprobe; null or empty uses PATH.
    /// </summary>
    public static string FFmpegDir { get; set; }

    public static string FFmpegExecutableName { get; set; } = "ffmpeg";

    /// <summary>
    ///     The file in FFmpegDir named FFmpegExecutableName with any extension, else the bare name
    ///     for a PATH lookup.
    /// </summary>
    internal static string ResolveFFmpegExecutable() {
        if (string.IsNullOrWhiteSpace(FFmpegDir)) return FFmpegExecutableName;

        return new DirectoryInfo(FFmpegDir).GetFiles()
                                           .FirstOrDefault(x => Path.GetFileNameWithoutExtension(x.Name)
                                                                    .Equals(FFmpegExecutableName, StringComparison.OrdinalIgnoreCase))
                                           ?.FullName
               ?? FFmpegExecutableName;
    }
}
