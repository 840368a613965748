// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog: as a folder picker
// (IsFolderPicker) it shows the WinForms FolderBrowserDialog, otherwise the WinForms
// OpenFileDialog; FileName is the chosen folder or file.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class CommonOpenFileDialog
    {
        public CommonOpenFileDialog()
        {
        }

        public string InitialDirectory { get; set; }

        public bool IsFolderPicker { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog { SelectedPath = InitialDirectory ?? "", ShowNewFolderButton = true })
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    FileName = dialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }
            using (var dialog = new OpenFileDialog { InitialDirectory = InitialDirectory ?? "" })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                FileName = dialog.FileName;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
