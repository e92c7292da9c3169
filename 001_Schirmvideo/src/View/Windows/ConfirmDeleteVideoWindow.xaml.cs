namespace Schirmvideo.View.Windows
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// This interaction logic is for confirming if a recording video must be deleted.
    /// </summary>
    public partial class ConfirmDeleteVideoWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfirmDeleteVideoWindow"/> class.
        /// </summary>
        public ConfirmDeleteVideoWindow()
        {
            // The data context is set before InitializeComponent, so bindings can reach the main
            // view model as soon as the markup loads.
            DataContext = App.MainViewModel;

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            InitializeComponent();
        }

        /// <summary>
        /// Bypasses the execcution. Just allows the command to get executed.
        /// </summary>
        /// <param name="sender">Object that fired this event.</param>
        /// <param name="e">Information about the event's data.</param>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
             e.CanExecute = true;
        }

        /// <summary>
        /// This window will be closed if the X is pressed.
        /// </summary>
        /// <param name="sender">Object that fired the event.</param>
        /// <param name="e">Information about the event's data.</param>
        private void CommandBinding_Executed_CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        /// <summary>
        /// This window will be minimized if the minimize button is pressed.
        /// </summary>
        /// <param name="sender">Object that fired the event.</param>
        /// <param name="e">Information about the event's data.</param>
        private void CommandBinding_Executed_MinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        /// <summary>
        /// The OK button and the X button in the title bar both use this handler, so either one
        /// reports true.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult also closes the window. WPF allows this only while the window
            // was opened with ShowDialog and throws otherwise.
            DialogResult = true;
        }
    }
}
