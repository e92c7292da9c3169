/*
 * Output resolutions, each with a Description that ResolutionToStringConverter shows as the pixel
 * size.
 */
using System.ComponentModel;

namespace Schirmvideo.Model
{
    public enum EncodingResolution
    {
        [Description("Original")] Original,

        [Description("3840x2160")] _4K,

        [Description("1920x1080")] P1080,

        [Description("1280x720")] P720,

        [Description("720x576")] P576,

        [Description("640x480")] P480
    }
}
