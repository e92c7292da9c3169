/*
 * Hover color setting, turned into a brush or text by converters.
 */
namespace Schirmvideo.Model
{
    public enum HoverBrush
    {
        Red,
        Transparent
    }
}
