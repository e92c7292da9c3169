using System.Windows.Controls;

namespace Schirmvideo.View.Controls.Settings;

/// <summary>
/// Interaction logic for SupportSettingsControl.xaml
/// </summary>
public partial class SupportSettingsControl : UserControl
{
    public SupportSettingsControl()
    {
        InitializeComponent();
    }
}
