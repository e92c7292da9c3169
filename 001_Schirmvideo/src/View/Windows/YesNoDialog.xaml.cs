namespace Schirmvideo.View.Windows
{
    using AbDefault;
    using Schirmvideo.Model;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// This interaction logic is for asking the user, some confirmations.
    /// </summary>
    public partial class YesNoDialog : INotifyPropertyChanged
    {
        /// <summary>
        /// "Continue?" is shown whenever no question is passed to a constructor.
        /// </summary>
        public static readonly DependencyProperty QuestionProperty =
            DependencyProperty.Register(nameof(Question),
                                        typeof(string),
                                        typeof(YesNoDialog),
                                        new PropertyMetadata("Continue?"));

        /// <summary>
        /// This is false by default, so the checkbox stays collapsed unless a constructor turns it
        /// on.
        /// </summary>
        public static readonly DependencyProperty ShowDoNotAskAgainProperty =
            DependencyProperty.Register(nameof(ShowDoNotAskAgain),
                                        typeof(bool),
                                        typeof(YesNoDialog),
                                        new PropertyMetadata(false));

        /// <summary>
        /// Initializes a new instance of the <see cref="YesNoDialog"/> class.
        /// </summary>
        public YesNoDialog()
        {
            DataContext = App.MainViewModel;

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="YesNoDialog"/> class.
        /// </summary>
        /// <param name="question">A line of text, that describes what the user should confirm.</param>
        public YesNoDialog(string question) : this()
        {
            // The parameterless constructor runs first, so the data context and markup exist
            // before the question is set.
            Question = question;
        }

        public YesNoDialog(bool showDoNotAskAgain) : this()
        {
            ShowDoNotAskAgain = showDoNotAskAgain;
        }

        public YesNoDialog(string question, bool showDoNotAskAgain) : this()
        {
            Question = question;
            ShowDoNotAskAgain = showDoNotAskAgain;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets a line of text, that describes what the user should confirm.
        /// </summary>
        public string Question
        {
            get => (string)GetValue(QuestionProperty);
            // Bindings and styles call SetValue directly, so PropertyChanged is raised only when
            // this setter is used.
            set
            {
                SetValue(QuestionProperty, value);
                OnPropertyChanged(nameof(Question));
            }
        }

        public bool ShowDoNotAskAgain
        {
            get => (bool)GetValue(ShowDoNotAskAgainProperty);
            set
            {
                SetValue(ShowDoNotAskAgainProperty, value);
                OnPropertyChanged(nameof(ShowDoNotAskAgain));
            }
        }

        /// <summary>
        /// Gets the solution of the interaction.
        /// </summary>
        public System.Windows.Forms.DialogResult DialogResult { get; private set; } = System.Windows.Forms.DialogResult.Cancel;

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
            // Closing through the command leaves DialogResult at its initial Cancel, the same as
            // the X button.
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
        /// When the Yes button is pressed, the user has accepted.
        /// </summary>
        /// <param name="sender">Object that fired the event.</param>
        /// <param name="e">Information about the event's data.</param>
        private void YesButtonClick(object sender, RoutedEventArgs e)
        {
            // This is the dialog's own Windows Forms result, not Window.DialogResult. Setting it
            // does not close the window, hence the explicit Close.
            DialogResult = System.Windows.Forms.DialogResult.Yes;

            Close();
        }

        /// <summary>
        /// When the No button is pressed, the user has denied.
        /// </summary>
        /// <param name="sender">Object that fired the event.</param>
        /// <param name="e">Information about the event's data.</param>
        private void NoButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.No;

            Close();
        }

        /// <summary>
        /// When the window is closed using the X, its equal to saying no.
        /// </summary>
        /// <param name="sender">Object that fired the event.</param>
        /// <param name="e">Information about the event's data.</param>
        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;

            // Dismissing with X clears the checkbox, so a cancelled dialog never carries a
            // do-not-ask-again choice.
            DoNotAskAgainCheckbox.IsChecked = false;

            Close();
        }

        private void OnPropertyChanged(string value)
        {
            PropertyChanged?.Invoke(this, new(value));
        }
    }
}
