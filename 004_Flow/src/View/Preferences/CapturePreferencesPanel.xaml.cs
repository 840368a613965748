/*
 * Lets the user edit capture preferences, which live on
 * FlowController.ProjectController.FlowMasterDataContext.PreferenceManager: the hot folder, the
 * vertical and horizontal overlay PNGs, the metadata fields read from a sample JPEG, and the
 * capture screen layout. The FlowController setter, not the constructor, calls
 * InitializeComponent, so the panel must have a controller assigned before it is shown. Folder and
 * file choices change the in-memory preferences at once, but they are saved only by the Save
 * button. Save also repoints the hot folder watcher.
 */
namespace Flow.View.Preferences
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Windows;
  using System.Windows.Controls;

  using NLog;

  using ExifLib;

  using Flow.Controls;
  using Flow.Controller;
  using Flow.Controller.Preferences;
  using Flow.Lib.Helpers;
  using Flow.Lib.Preferences;
  using Flow.Schema.LinqModel.DataContext;
  using Flow.Lib;
  using Flow.View.Project.ProjectTemplate.Base;
  using Flow.View.Dialogs;
  using System.IO;

  /// <summary>
  /// Interaction logic for CapturePreferencesPanel.xaml
  /// </summary>
  public partial class CapturePreferencesPanel : ProjectTemplatePanelBase
	{
    /// <summary>
    /// Shared by the handlers to log exceptions, which they catch instead of letting them reach the
    /// UI.
    /// </summary>
    private static Logger logger = LogManager.GetCurrentClassLogger();
    
    public PreferencesController PreferencesController { get; set; }
    private FlowController _flowController { get; set; }

    /// <summary>
    /// Assigning this property builds the panel: it seeds AllFields, loads the XAML and fills the
    /// AdjustMethod choices.
    /// </summary>
    public FlowController FlowController {

      get
      {
        return _flowController;
      }
      
      set
      {
        _flowController = value;
        if ( _flowController != null )
        {
          // AllFields starts with only the saved match source field, or empty if none is saved;
          // loading a sample image replaces the whole list.
          AllFields = new List<ExifField>();
          if (_flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.MetaMatchSourceField != null)
          {
            AllFields.Add(_flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.MetaMatchSourceField);
          }
        }

        InitializeComponent();

        // These items are added after InitializeComponent because AdjustMethod exists only once
        // the XAML is loaded.
        AdjustMethod.Items.Add("Move Lights");
        AdjustMethod.Items.Add("Change Camera F-Stop");
      }

    }


    /// <summary>
    /// The metadata fields offered for matching.
    /// </summary>
    public List<ExifField> AllFields { get; set; }
    
    /// <summary>
    /// Left empty because InitializeComponent runs when FlowController is set.
    /// </summary>
    public CapturePreferencesPanel()
    {
    }

    /// <summary>
    /// The dialog opens at the last browsed folder. A cancelled dialog returns an empty string and
    /// changes nothing. Otherwise the chosen folder is stored in the preference, the text box and
    /// LastBrowsedFolder.
    /// </summary>
    private void btnSelectFolder_Click(object sender, EventArgs e)
    {
      try
      {
        string folder = DialogUtility.SelectFolder(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder, "Select Hot FolderDirectory");

        if (string.IsNullOrEmpty(folder))
        {
          return;
        }

        FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory = folder;
        txtHotFolder.Text = folder;

        FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder = folder;
      }
      catch (Exception exc)
      {
        logger.ErrorException("Exception occurred.", exc);
      }
    }

    /// <summary>
    /// Preferences are saved first, then the watcher is pointed at the current HotFolderDirectory.
    /// The null checks skip that step when no capture controller or hot folder controller exists
    /// yet.
    /// </summary>
    private void btnSave_Click(object sender, RoutedEventArgs e)
    {
      FlowController.ProjectController.FlowMasterDataContext.SavePreferences();
      if ( FlowController.CaptureController != null && FlowController.CaptureController.HotfolderController != null )
      {
        FlowController.CaptureController.HotfolderController.ChangeHotfolderWatcher( FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory );
      }
    }

    /// <summary>
    /// Sets the vertical overlay path only when a file was picked; the dialog starts in the
    /// projects directory.
    /// </summary>
    private void btnSelectPng_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        string selectedImage = DialogUtility.SelectFile("Select Vertical Overlay PNG File", FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ProjectsDirectory, "PNG File (*.png)|*.png");
        if (!string.IsNullOrEmpty(selectedImage))
        {
          FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.OverlayPngPath = selectedImage;
        }
      }
      catch (Exception exc)
      {
        logger.ErrorException("Exception occurred.", exc);
      }
    }
    /// <summary>
    /// Same as the vertical overlay, but stores HorizontalOverlayPngPath.
    /// </summary>
    private void btnSelectHorizontalPng_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        string selectedImage = DialogUtility.SelectFile("Select Horizontal Overlay PNG File", FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ProjectsDirectory, "PNG File (*.png)|*.png");
        if (!string.IsNullOrEmpty(selectedImage))
        {
          FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.HorizontalOverlayPngPath = selectedImage;
        }
      }
      catch (Exception exc)
      {
        logger.ErrorException("Exception occurred.", exc);
      }
    }

    private void btnOrphanedImages_Click(object sender, RoutedEventArgs e)
    {
      FlowController.ProjectController.FixOrphanedImages();
    }

    /// <summary>
    /// The dialog starts in the current project's image folder only if that folder exists and has
    /// at least one top-level file; otherwise it starts on the Desktop. These file system checks
    /// run outside the try block.
    /// </summary>
    private void btnBrowseSampleImage_Click(object sender, RoutedEventArgs e)
    {

      string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
      if (FlowController.ProjectController.CurrentFlowProject != null)
      {
        if(System.IO.Directory.Exists(FlowController.ProjectController.CurrentFlowProject.ImageDirPath))
        {
          if(System.IO.Directory.GetFiles(FlowController.ProjectController.CurrentFlowProject.ImageDirPath, "*.*", SearchOption.TopDirectoryOnly).Count() > 0)
          {
            path = FlowController.ProjectController.CurrentFlowProject.ImageDirPath;
          }
        }
      }
      
      try {
          
        string selectedImage = DialogUtility.SelectFile("Select Sample File", path, "JPG File (*.jpg)|*.jpg");
        if (!string.IsNullOrEmpty(selectedImage))
        {
          // Replaces the list, so the seeded match source field is dropped unless the sample image
          // also holds that tag.
          AllFields = new List<ExifField>();

          using (ExifReader reader = new ExifReader(selectedImage))
          {
            reader.GetJpegThumbnailBytes();

            // Asks the reader for every ExifTags value. For each tag it finds, the lambda adds an
            // ExifField to AllFields as a side effect, which runs only because ToArray forces the
            // query.
            string[] TagValColl = Enum.GetValues(typeof(ExifTags)).Cast<ExifTags>()
              .Select(tag =>
              {
                ushort tagID = (ushort)tag;
                object tagValue;
                // Tags absent from the image yield null; they are filtered out below and never
                // reach AllFields.
                if (!reader.GetTagValue<object>(tagID, out tagValue))
                {
                  return null;
                }

                int[] fraction;
                // Rational tags read both as a double and as a numerator/denominator pair, e.g.
                // 0.004 with 1/250 becomes "0.004 (1/250)".
                if (tagValue is double && reader.GetTagValue<int[]>(tagID, out fraction))
                {
                  tagValue = string.Format("{0} ({1}/{2})", tagValue, fraction[0], fraction[1]);
                }

                // user comment and maker note arrive as raw bytes
                if ((tagID == 0x9286 || tagID == 0x927C) && tagValue.GetType() == typeof(byte[]))
                {
                  // Decodes the bytes as ASCII, removes the "ASCII" marker text and trims NUL
                  // padding from both ends.
                  tagValue = System.Text.Encoding.ASCII.GetString(tagValue as byte[]).Replace("ASCII", "").Trim('\0');
                }

                // The field id is the decimal tag number, e.g. 0x9286 becomes "37510".
                string tagName = Enum.GetName(typeof(ExifTags), tag);
                AllFields.Add(new ExifField(tagID.ToString(), tagName, RenderTag(tagValue)));
                return String.Format("{0}: {1}", tagName, RenderTag(tagValue));
              })
              .Where(x => x != null).ToArray();

            System.Console.Write( string.Join("\r\n", TagValColl));

          }

            // The list is bound only after the reader is disposed.
            lstAllFilds.ItemsSource = AllFields;
        }
            
      }
      catch (Exception exc)
      {
        logger.ErrorException("Exception occurred.", exc);
      }
    }

    
    /// <summary>
    /// Byte arrays longer than 20 become one hex string, e.g. 21 bytes give "0x" plus 42 digits.
    /// Other arrays are joined with ", ", e.g. {1, 2} gives "1, 2". Non-arrays use ToString.
    /// </summary>
    private static string RenderTag(object tagValue) 
    { 
        Array array = tagValue as Array; 
        if(array != null)
        { 
          if (array.Length > 20 && array.GetType().GetElementType() == typeof(byte)
        ) {
          return "0x" + string.Join("", 
            (from byte x in array select x.ToString("X2")
            ).ToArray());

        } 
        return string.Join(", ", (from object x in array select x.ToString()
        ).ToArray());
      } 
      return tagValue.ToString(); 
    }

    private void RadioButton_Checked(object sender, RoutedEventArgs e)
    {

    }

    private void RadioButton_Unchecked(object sender, RoutedEventArgs e)
    {

    }

    /// <summary>
    /// Without a capture controller nothing can be reset, so the method returns before asking.
    /// </summary>
    private void btnResetCaptureLayout_Click(object sender, RoutedEventArgs e)
    {
      if ( _flowController == null || _flowController.CaptureController == null )
      {
        return;
      }
      FlowMessageBox msg = new FlowMessageBox("Reset Capture Screen", "Are you sure you want to do this?");
      if ( msg.ShowDialog() == true )
      {
        
        string layoutPath = Path.Combine(FlowContext.FlowConfigDirPath, "DefaultDockSettings.xml");

        string dockSettingsPath = Path.Combine(FlowContext.FlowConfigDirPath, "DockSettings.xml");

        if ( File.Exists(dockSettingsPath) == true )
        {
          // Deletes the saved dock layout so it is not reloaded over the reset.
          File.Delete(dockSettingsPath);
        }

        if ( File.Exists(layoutPath) == true )
        {
          try
          {
            // Loads the shipped default layout into the existing dock manager.
            _flowController.CaptureController.CaptureDockPanel.DockMgr.RestoreLayout( layoutPath );
            _flowController.CaptureController.CaptureDockPanel.DockMgr.UpdateLayout();
          }
          catch ( Exception  )
          {
            // If the default layout cannot be applied, saving on close is turned off so the failed
            // state is not written back.
            _flowController.CaptureController.SaveLayoutOnClose = false;
          }
          _flowController.Capture();
          return;
        }

        //Redraw the entire window

        _flowController.ApplicationPanel.KillCaptureDockPanel();

        // With no default layout file, the dock panel is torn down and the controller cleared so
        // that Capture() builds both afresh.
        _flowController.CaptureController = null;

        _flowController.Capture();        
      }
    }
	}
}
