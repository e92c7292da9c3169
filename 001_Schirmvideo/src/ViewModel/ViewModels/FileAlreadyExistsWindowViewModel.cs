/*
 * Backs a dialog shown for a target file that already exists. It exposes the path, a title built
 * from the application's title and year, and a command that opens the containing folder with
 * Process.Start.
 */
using System.IO;
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.ViewModels;

namespace Schirmvideo.ViewModel.ViewModels
{
    public class FileAlreadyExistsWindowViewModel : BaseViewModel
    {
        private string _targetFullPath;

        public string TargetFullPath
        {
            get => _targetFullPath;
            set
            {
                _targetFullPath = value;
                InvokePropertyChanged(nameof(TargetFullPath));
            }
        }

        public string Title => $"{AbDefault.AbstractApplication.AppInformation.Title} {AbDefault.AbstractApplication.AppInformation.Year}";
        public MainViewModel MainViewModel { get; set; }
        public ICommand OpenExplorerCommand { get; set; }

        public FileAlreadyExistsWindowViewModel(MainViewModel mainViewModel, string targetFullPath)
        {
            MainViewModel = mainViewModel;
            TargetFullPath = targetFullPath;
            OpenExplorerCommand = new RelayCommand(OpenExplorer, CanOpenExplorer);
        }

        private bool CanOpenExplorer(object obj)
        {
            // Disabled when the folder does not exist. Path.GetDirectoryName yields null for a
            // root or null path, and Directory.Exists(null) returns false.
            return Directory.Exists(Path.GetDirectoryName(TargetFullPath));
        }

        private void OpenExplorer(object obj)
        {
            System.Diagnostics.Process.Start(Path.GetDirectoryName(TargetFullPath));
        }
    }
}
