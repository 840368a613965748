/*
 * Wraps the Windows Forms open and save dialogs and the Ookii Vista folder browser in static calls
 * that show a modal dialog and return the chosen path. Each public method gets a configured
 * dialog, often from a private factory, shows it and reads the result. Cancel is reported
 * differently per method: SaveFile gives an empty string, SelectFolder gives null, and the open
 * methods return the dialog's name properties as they stand.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Ookii.Dialogs.Wpf;

namespace Flow.Controls
{
	public static class DialogUtility
	{
		public static String SelectFile(String title, String initialDirectory, String filter)
		{
			// No dialog result is inspected here, so the caller receives FileName as the dialog
			// left it when it closed.
			OpenFileDialog dialog = GetOpenFileDialog(title, filter);
			dialog.Multiselect = false;
			dialog.ShowDialog();

			return dialog.FileName;
		}

		public static String[] SelectFiles(String title, String initialDirectory, String filter)
		{
			OpenFileDialog dialog = GetOpenFileDialog(title, filter);
			dialog.Multiselect = true;
			dialog.ShowDialog();

			return dialog.FileNames;
		}

		/// <summary>
		/// Shared by both open methods, which set Multiselect themselves after this returns.
		/// </summary>
		static OpenFileDialog GetOpenFileDialog(String title, String filter)
		{
			var dialog = new OpenFileDialog();

			dialog.Title = title;
			dialog.Filter = filter;
			
			return dialog;
		}

    public static string SaveFile(string title, string initialDirectory, string defaultFileName, string filter)
    {
      var saveDialog = new SaveFileDialog();

      saveDialog.Title = title;
      saveDialog.InitialDirectory = initialDirectory;
      saveDialog.FileName = defaultFileName;
      saveDialog.Filter = filter;

      // Any result other than Cancel keeps the typed or default name, so a caller tests for an
      // empty string to detect cancellation.
      if (saveDialog.ShowDialog() == DialogResult.Cancel)
        saveDialog.FileName = "";
      return saveDialog.FileName;
    }

    public static string SelectFolder(Environment.SpecialFolder rootFolder, string description)
    {
      VistaFolderBrowserDialog dialog = GetFolderBrowserDialog(rootFolder, description);

      // ShowDialog returns a nullable bool, and only an explicit false maps to null; true or null
      // fall through to SelectedPath.
      if (dialog.ShowDialog() == false)
        return null;

      return dialog.SelectedPath;
    }
    public static string SelectFolder(string rootFolder, string description)
    {
      VistaFolderBrowserDialog dialog = GetFolderBrowserDialog(rootFolder, description);

      if (dialog.ShowDialog() == false)
        return null;

      return dialog.SelectedPath;
    }


    static VistaFolderBrowserDialog GetFolderBrowserDialog(Environment.SpecialFolder rootFolder, string description)
		{
      return new VistaFolderBrowserDialog
			           {
			           	RootFolder = rootFolder,
			           	Description = description
			           };
		}
    /// <summary>
    /// This overload seeds SelectedPath instead of RootFolder, so the dialog opens at that path
    /// rather than at a special folder.
    /// </summary>
    static VistaFolderBrowserDialog GetFolderBrowserDialog(string rootFolder, string description)
		{
      return new VistaFolderBrowserDialog
			           {
			           	SelectedPath = rootFolder,
			           	Description = description
			           };
		}
    static FolderBrowserDialog GetFolderBrowserDialogOLD(string rootFolder, string description)
    {
      return new FolderBrowserDialog
      {
        SelectedPath = rootFolder,
        Description = description
      };
    }
  }
}
