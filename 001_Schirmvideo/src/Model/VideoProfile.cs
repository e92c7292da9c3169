using System;
using AbDefault;
using AbLanguage;
using AbLanguage.Model;

namespace Schirmvideo.Model;

/// <summary>
/// Describes a preset of frame rate and resolution with a translated display name.
/// </summary>
public class VideoProfile {
    [field: NonSerialized]
    public string Key { get; private set; }

    /// <summary>
    ///     The name of the video profile.
    /// </summary>
    [field: NonSerialized]
    public string Name { get; private set; }

    /// <summary>
    ///     The framerate in frames per second.
    /// </summary>
    [field: NonSerialized]
    public int FramesPerSecond { get; set; }

    /// <summary>
    ///     The resolution of the video.
    /// </summary>
    [field: NonSerialized]
    public EncodingResolution Resolution { get; set; }

    /// <summary>
    ///     The target bitrate in kbps.
    /// </summary>
    public int Bitrate { get; set; }

    /// <summary>
    ///     The max bitrate in kbps.
    /// </summary>
    public int MaxBitrate { get; set; }

    /// <summary>
    /// The name is resolved once now and again on every language change, so ToString always shows
    /// the current translation.
    /// </summary>
    public VideoProfile(string key, int framesPerSecond, EncodingResolution encodingResolution) {
        Key = key;
        FramesPerSecond = framesPerSecond;
        Resolution = encodingResolution;

        UpdateName();

        // Without a language service the name stays null and no handler is attached.
        if (AbstractApplication.Language != null)
            AbstractApplication.Language.LanguageChanged += _ => { UpdateName(); };
    }

    private void UpdateName() { Name = AbstractApplication.Language?.GetTranslation("Schirmvideo", Key); }

    public override string ToString() { return Name; }
}
