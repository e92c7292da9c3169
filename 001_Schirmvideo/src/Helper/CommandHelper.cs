/*
 * Holds one shared instance of each window command (close, show, minimize, toggle size) in static
 * fields, so every binding uses the same objects.
 */
using AbDefault.ViewModel.Commands;

using Schirmvideo.ViewModel.Commands;

namespace Schirmvideo.Helper
{
    public static class CommandHelper
    {
        public static readonly CloseApplicationCommand CloseApplication = new CloseApplicationCommand();

        public static readonly ShowApplicationCommand ShowApplication = new ShowApplicationCommand();

        public static readonly MinimizeApplicationCommand MinimzeApplication = new MinimizeApplicationCommand();

        public static readonly ToggleApplicationSizeCommand ToggleApplication = new ToggleApplicationSizeCommand();
    }
}
