namespace Schirmvideo.View.Windows
{
    using System.Windows;

    /// <summary>
    /// This interactions logic is for visualizing that the file already exits.
    /// </summary>
    public partial class FileAlreadyExistsWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileAlreadyExistsWindow"/> class.
        /// </summary>
        public FileAlreadyExistsWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // This closes the dialog with a true result. It is valid only when shown with
            // ShowDialog.
            DialogResult = true;
        }
    }
}
