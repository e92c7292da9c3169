namespace Schirmvideo.View.Windows
{
    using AlvaTec.Models;
    using Schirmvideo.Model;
    using System.ComponentModel;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : AlvaTecWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow() : base(App.HotkeyManager)
        {
            DataContext = App.MainViewModel;
            Closing += MainWindow_Closing;

            InitializeComponent();
        }

        protected override void InitHotkeys()
        {
            // Runs inside the base constructor, before DataContext is set, hence App.MainViewModel.
            AddHotkeyEvent(HotkeyType.StartStopRecording, new(() =>
            {
                if (App.MainViewModel.StartCountDownCommand.CanExecute(null))
                {
                    App.MainViewModel.StartCountDownCommand.Execute(null);
                }
            }));
            AddHotkeyEvent(HotkeyType.ToggleWebcam, new(() =>
            {
                if (App.MainViewModel.ToggleWebcamCommand.CanExecute(null))
                {
                    App.MainViewModel.ToggleWebcamCommand.Execute(null);
                }
            }));
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // The window never closes by itself: WindowClosingCommand shuts the application down,
            // or ignores the request while encoding. While the hotkey dialog or the rectangle
            // selection is up, the request is dropped.
            e.Cancel = true;

            if (App.MainViewModel.CanMainWindowClose)
            {
                App.MainViewModel.WindowClosingCommand.Execute(null);
            }
        }
    }
}
