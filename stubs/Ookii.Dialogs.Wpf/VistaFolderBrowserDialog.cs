// Stand-in for Ookii.Dialogs.Wpf.VistaFolderBrowserDialog: the folder picker, shown through the
// WinForms FolderBrowserDialog. ShowDialog returns true when a folder was chosen (SelectedPath).
using System;
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    /// <summary>
    /// Always the WinForms tree dialog here, while Ookii shows the Vista-style folder picker where
    /// the system supports it.
    /// </summary>
    public class VistaFolderBrowserDialog
    {
        public VistaFolderBrowserDialog()
        {
            RootFolder = Environment.SpecialFolder.Desktop;
            Description = "";
            SelectedPath = "";
        }

        public Environment.SpecialFolder RootFolder { get; set; }

        public string Description { get; set; }

        public string SelectedPath { get; set; }

        public bool? ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.RootFolder = RootFolder;
                dialog.Description = Description ?? "";
                dialog.SelectedPath = SelectedPath ?? "";
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
