// Stands in for Ookii.Dialogs.Wpf's VistaSaveFileDialog: hands on to Microsoft.Win32.SaveFileDialog.
namespace Ookii.Dialogs.Wpf {
    using System.IO;
    using Microsoft.Win32;

    public class VistaSaveFileDialog {
        /// <summary>
        ///     The proposed file on opening; the chosen file after ShowDialog returned true.
        /// </summary>
        public string FileName { get; set; }

        public string Filter { get; set; }

        public string DefaultExt { get; set; }

        public bool? ShowDialog() {
            var dialog = new SaveFileDialog {
                Filter = Filter,
                DefaultExt = DefaultExt
            };
            // As in the original, a full path opens its folder and proposes the bare file name.
            if (!string.IsNullOrEmpty(FileName)) {
                dialog.InitialDirectory = Path.GetDirectoryName(FileName);
                dialog.FileName = Path.GetFileName(FileName);
            }

            var result = dialog.ShowDialog();
            if (result == true) {
                FileName = dialog.FileName;
            }

            return result;
        }
    }
}
