// Stands in for Xabe.FFmpeg: the codec, audio quality and speed enumerations the program names.
namespace Xabe.FFmpeg.Enums;

public enum VideoCodec {
    h264,
    vp9,
    mpeg2video
}

public enum AudioCodec {
    aac,
    vorbis
}

/// <summary>
///     Audio qualities; each value is the bitrate in kbps.
/// </summary>
public enum AudioQuality {
    Low = 64,
    Normal = 128,
    High = 192,
    VeryHigh = 384
}

/// <summary>
///     Encoder speed, named after x264's presets.
/// </summary>
public enum Speed {
    UltraFast,
    SuperFast,
    VeryFast,
    Faster,
    Fast,
    Medium,
    Slow,
    Slower,
    VerySlow
}
