// Stands in for Xabe.FFmpeg: VideoSize, a frame size with the preset sizes the program scales to.
namespace Xabe.FFmpeg.Enums;

public class VideoSize {
    public static readonly VideoSize Uhd2160 = new(3840, 2160);
    public static readonly VideoSize Hd1080 = new(1920, 1080);
    public static readonly VideoSize Hd720 = new(1280, 720);
    public static readonly VideoSize Pal = new(720, 576);
    public static readonly VideoSize Vga = new(640, 480);

    public VideoSize(int width, int height) {
        Width = width;
        Height = height;
    }

    public int Width { get; }

    public int Height { get; }

    /// <summary>
    ///     "WxH", as ffmpeg's scale filter takes it.
    /// </summary>
    public string Resolution => $"{Width}x{Height}";
}
