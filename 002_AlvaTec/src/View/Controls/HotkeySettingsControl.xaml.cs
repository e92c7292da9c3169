namespace AlvaTec.View.Controls {
    using System.Windows.Controls;

    /// <summary>
    ///     Interaction logic for HotkeySettingsControl.xaml
    /// </summary>
    public partial class HotkeySettingsControl : UserControl {
        /// <summary>
        /// No logic beyond loading the XAML.
        /// </summary>
        public HotkeySettingsControl() {
            InitializeComponent();
        }
    }
}
