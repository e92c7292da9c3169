using System;
using System.IO;
using System.Text.Json.Serialization;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using AlvaTec.Models;
using Schirmvideo.Helper;
using Schirmvideo.ViewModel.ViewModels;

namespace Schirmvideo.Model;

/// <summary>
/// Persisted user settings; the defaults set here apply only when a value is missing.
/// </summary>
public class SettingsModel : AlvaTecSettings {

    /// <summary>
    /// Stays true until cleared; while true, the audio manager selects every new device.
    /// </summary>
    public bool IsFirstStart { get; set; } = true;

    public bool IsShowWidgetSelected { get; set; } = true;

    public bool IsDoNotAskAgainSelected { get; set; }

    public bool DiscardRecording { get; set; }

    public bool IsDoNotAskAgainOnVideoDeletionSelected { get; set; }

    public bool IsFileAlreadyExistsDoNotAskAgainSelected { get; set; }

    public int RecordingFrameRate { get; set; }
    /// <summary>
    /// Kbps; it matches one of the bitrates offered by the audio manager.
    /// </summary>
    public int AudioBitrate { get; set; } = 128;
    public int CountdownDuration { get; set; } = 3;

    public CursorTypeEnum SelectedCursorType { get; set; }
    public HoverBrush SelectedHoverBrush { get; set; }

    public bool IsRecordMicrophoneEnabled { get; set; }


    public bool IsRecordPlayBackEnabled { get; set; } = true;

    public string TempFolder { get; set; }

    public string OutputFolder { get; set; }

    public bool SelectedKeepAspectRatio { get; set; } = true;

    public bool ShowMouseClickVisualization { get; set; }

    /// <summary>
    ///     Sets the name for the temporary capture file.
    /// </summary>
    [JsonIgnore]
    public readonly string CaptureFileName = "Cache_";

    /// <summary>
    ///     Sets the extension for the temporary capture file.
    ///     This really does not matter, this is just used for FFMPEG to determine which
    ///     extension the file has.
    /// </summary>
    [JsonIgnore]
    public readonly string CaptureFileExtension = ".mkv";

    /// <summary>
    ///     Creates the complete path for the recording session cache file using the current timestamp.
    ///     The returned value is a file path, not a folder.
    ///     Do not store this value in settings, because each app start and each recording session may require a new timestamp.
    /// </summary>
    /// <param name="tempFolder">The folder which should be used to store the cache file.</param>
    /// <returns></returns>
    public string CreateCaptureFilePath(string tempFolder) {
        // Each call yields a new path from local time with second resolution, e.g.
        // Cache_05-03-2024_14-07-09.mkv; two calls within the same second give the same path.
        return Path.Combine(
            tempFolder,
            CaptureFileName + DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss") + CaptureFileExtension);
    }

    /// <summary>
    ///     The complete path to the temporary capture file.
    ///     This is the full file path, not the folder.
    ///     It is calculated at runtime, because a recording may start on a different app start
    ///     or on another day than a persisted value would reflect.
    /// </summary>
    [JsonIgnore]
    [Obsolete("Use CreateCaptureFilePath(string tempFolder) once per recording session instead.")]
    public string CompleteCapturePath => CreateCaptureFilePath(TempFolder);

    /// <summary>
    /// Selection is kept by device name, so a different device with an identical name is treated as
    /// selected.
    /// </summary>
    public HashSet<string> SelectedAudioDeviceNames { get; set; } = [];

    public string SelectedVideo { get; set; }

    /// <summary>
    ///     The last selection of the area which was recorded.
    /// </summary>
    public Rect? SelectionRectangle { get; set; }

    public string SelectedScreenDeviceName { get; set; }

    /// <summary>
    ///     True if the user last time has used the simple or advanced settings mode in the video section.
    /// </summary>
    public bool UseAdvancedSettings { get; set; }

    public string SelectedProfile { get; set; }

    public int SelectedFps { get; set; }

    public EncodingResolution SelectedResolution { get; set; }

    public Rect? WebcamWindowPosition { get; set; }

    public SettingsModel(string path) : base(path) { }

    public SettingsModel() : base() { }
}
