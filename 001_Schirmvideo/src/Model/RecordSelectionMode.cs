/*
 * The area a recording covers: none, full screen, a rectangle or a window.
 */
namespace Schirmvideo.Model
{
    public enum RecordSelectionMode
    {
        None,
        FullScreen,
        Rectangle,
        Window
    }
}
