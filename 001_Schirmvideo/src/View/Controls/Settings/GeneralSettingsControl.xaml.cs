using System.Windows.Controls;

namespace Schirmvideo.View.Controls.Settings;

/// <summary>
/// Interaction logic for GeneralSettingsControl.xaml
/// </summary>
public partial class GeneralSettingsControl : UserControl
{
    public GeneralSettingsControl()
    {
        InitializeComponent();
    }
}
