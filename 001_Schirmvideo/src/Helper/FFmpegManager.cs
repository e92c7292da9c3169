using System;
using System.Drawing;
using System.IO;
using AbLog.Commons.Interfaces;
using Schirmvideo.Model;
using Xabe.FFmpeg;
using Xabe.FFmpeg.Enums;
using Xabe.FFmpeg.Model;

namespace Schirmvideo.Helper;

/// <summary>
/// Wraps media file reads so that failures are logged and turn into null results instead of
/// exceptions.
/// </summary>
public static class FFmpegManager {

    /// <summary>
    ///     Returns the FFMPEG media properties of the given media info.
    /// </summary>
    /// <param name="log">The log.</param>
    /// <param name="mediaInfo">The media info.</param>
    /// <returns></returns>
    public static MediaProperties TryGetMediaProperties(IAbLog log, IMediaInfo? mediaInfo) {
        if (mediaInfo == null)
            return null;

        try {
            return mediaInfo.Properties;
        } catch (Exception ex) {
            log?.Warn("Error while reading media properties", ex);
            return null;
        }
    }

    public static IMediaInfo? CreateMediaInfo(IAbLog log, string path) {
        try {
            return new MediaInfo(path);
        } catch (Exception ex) {
            log?.Warn($"Error while getting media info ({path})", ex);
            return null;
        }
    }

    /// <summary>
    /// Rounds the reported rate, e.g. 29.97 becomes 30; an unreadable file or a rate that rounds to
    /// zero or below gives null.
    /// </summary>
    public static int? TryGetFrameRate(IAbLog log, string filePath) {
        MediaProperties properties = TryGetMediaProperties(log, filePath);

        if (properties == null) return null;

        var frameRate = (int)Math.Round(properties.FrameRate);

        if (frameRate <= 0) return null;

        return frameRate;
    }

    /// <summary>
    ///     Logs the video information of the input file.
    /// </summary>
    /// <param name="log">The log.</param>
    /// <param name="videoInfo">The video from which the information should be retrieved and logged.</param>
    /// <param name="fileInfo">The file from which the information should be retrieved and logged.</param>
    public static void LogVideoInfo(IAbLog log, IMediaInfo? videoInfo, FileInfo fileInfo) {
        // Logging must never break the caller, so every failure is caught and logged as an error.
        try {
            MediaProperties properties = TryGetMediaProperties(log, videoInfo);

            if (properties != null) {
                log?.Info("Video full name : " + videoInfo.FileInfo.FullName);
                log?.Info($"Framerate : {properties.FrameRate} fp");
                log?.Info($"Resolution : {properties.Width} x {properties.Height}");
                log?.Info("Video format : " + properties.VideoFormat);
                log?.Info("Audio format : " + (properties.AudioFormat ?? "(none)"));
            } else {
                log?.Warn("Video metadata could not be read from the source file.");
            }

            // The length is logged even when no metadata could be read.
            log?.Info($"File Size : {fileInfo.Length} bytes");

            // When the video is corrupt the file size will be 0
            if (fileInfo.Length <= 0) log?.Warn("Recorded video file could be corrupted.");
        } catch (Exception ex) {
            log?.Error("Error while logging video info", ex);
        }
    }

    /// <summary>
    ///     Gets the video size of the input file.
    /// </summary>
    /// <param name="videoInfo">The video from which the size should be retrieved.</param>
    public static VideoSize? TryGetVideoSize(IAbLog log, IMediaInfo? videoInfo) {
        try {
            MediaProperties properties = TryGetMediaProperties(log, videoInfo);

            // A zero or negative dimension is treated as unreadable metadata, so callers can use
            // the capture area fallback.
            if (properties == null || properties.Width <= 0 || properties.Height <= 0)
                return null;

            return new VideoSize(properties.Width, properties.Height);
        } catch (Exception ex) {
            log?.Error("Error while getting video size", ex);
            return null;
        }
    }

    /// <summary>
    ///     Gets the video size from the capture area as fallback when media metadata cannot be read.
    /// </summary>
    public static VideoSize? TryGetVideoSizeFromCaptureArea(IAbLog log, Rectangle captureArea) {
        // An empty capture area cannot serve as a fallback either, so null is returned.
        if (captureArea.Width <= 0 || captureArea.Height <= 0)
            return null;

        log?.Warn($"Using capture area dimensions as fallback: {captureArea.Width} x {captureArea.Height}");

        return new VideoSize(captureArea.Width, captureArea.Height);
    }

    /// <summary>
    /// Overload by path; a file that cannot be opened logs a warning and yields null.
    /// </summary>
    public static MediaProperties TryGetMediaProperties(IAbLog log, string filePath) {
        IMediaInfo mediaInfo = CreateMediaInfo(log, filePath);
        return TryGetMediaProperties(log, mediaInfo);
    }

}
