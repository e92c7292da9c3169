namespace Schirmvideo.View.Windows
{
    using AbDefault;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    /// <summary>
    /// This interaction logic is for showing some additional information about the video to save it.
    /// </summary>
    public partial class SaveVideoWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SaveVideoWindow"/> class.
        /// </summary>
        public SaveVideoWindow()
        {
            InitializeComponent();

            // This is set after InitializeComponent. Bindings still pick up the view model because
            // they react to the data context changing.
            DataContext = App.MainViewModel;

            // The window closes itself as soon as the encoder reports that encoding has begun,
            // whichever path started it.
            App.MainViewModel.EncoderViewModel.EncodingStarted += EncoderViewModel_EncodingStarted;
            Closed += (sender, e) => App.MainViewModel.EncoderViewModel.EncodingStarted -= EncoderViewModel_EncodingStarted;

            // As for the main window: the program ends, unless the request is ignored while encoding
            // or a discard has asked to return to the main window.
            Closed += (sender, e) => App.MainViewModel.WindowClosingCommand.Execute(null);
        }

        private void EncoderViewModel_EncodingStarted(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Bypasses the execcution. Just allows the command to get executed.
        /// </summary>
        /// <param name="sender">Object that fired this event.</param>
        /// <param name="e">Information about the event's data.</param>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
             // The minimize and close commands are never disabled.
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
    }
}
