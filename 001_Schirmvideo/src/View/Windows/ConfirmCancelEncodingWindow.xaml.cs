/*
 * Asks the user to confirm cancelling an encoding, binds to the app's shared main view model, and
 * handles its own close and minimize commands.
 */
using System.Windows;
using System.Windows.Input;

namespace Schirmvideo.View.Windows
{
    /// <summary>
    /// Interaction logic for ConfirmCancelEncodingWindow.xaml
    /// </summary>
    public partial class ConfirmCancelEncodingWindow : Window
    {
        public ConfirmCancelEncodingWindow()
        {
            // The DataContext is set before InitializeComponent, so markup bindings resolve
            // against the main view model as soon as they are created.
            DataContext = App.MainViewModel;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The close and minimize commands are always enabled.
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void CommandBinding_Executed_MinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown by ShowDialog and makes that call return
            // true.
            DialogResult = true;
        }
    }
}
