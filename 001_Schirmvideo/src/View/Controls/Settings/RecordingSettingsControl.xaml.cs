using System.Windows.Controls;

namespace Schirmvideo.View.Controls.Settings;

/// <summary>
/// Interaction logic for RecordingSettingsControl.xaml
/// </summary>
public partial class RecordingSettingsControl : UserControl
{
    public RecordingSettingsControl()
    {
        InitializeComponent();
    }
}
