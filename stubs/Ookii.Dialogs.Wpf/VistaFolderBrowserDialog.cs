// Stands in for Ookii.Dialogs.Wpf's VistaFolderBrowserDialog: hands on to System.Windows.Forms.FolderBrowserDialog.
namespace Ookii.Dialogs.Wpf {
    using System.Windows.Forms;

    public class VistaFolderBrowserDialog {
        /// <summary>
        ///     The folder selected on opening; the chosen folder after ShowDialog returned true.
        /// </summary>
        public string SelectedPath { get; set; }

        public bool ShowNewFolderButton { get; set; }

        public bool? ShowDialog() {
            using (var dialog = new FolderBrowserDialog { SelectedPath = SelectedPath, ShowNewFolderButton = ShowNewFolderButton }) {
                var result = dialog.ShowDialog() == DialogResult.OK;
                SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}
