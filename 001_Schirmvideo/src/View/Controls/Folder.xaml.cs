using System.Windows.Controls;

namespace Schirmvideo.View.Controls;

/// <summary>
/// Interaction logic for Folder.xaml
/// </summary>
public partial class Folder : UserControl
{
    /// <summary>
    /// Icon only; the path takes its fill from this control's Foreground.
    /// </summary>
    public Folder()
    {
        InitializeComponent();
    }
}
