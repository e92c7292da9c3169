namespace Schirmvideo.View.Windows
{
    /// <summary>
    /// Shows the progress and the result of encoding or keeping a recording.
    /// </summary>
    public partial class EncodingWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EncodingWindow"/> class.
        /// </summary>
        public EncodingWindow()
        {
            DataContext = App.MainViewModel.EncoderViewModel;

            InitializeComponent();
        }
    }
}
