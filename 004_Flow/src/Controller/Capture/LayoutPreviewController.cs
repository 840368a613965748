/*
 * Drives the capture screen's layout preview panel: it lists layout files from a browsable folder,
 * lets the user pick one by mouse or keyboard, renders the chosen layout with the current
 * subject's data to a JPEG, and shows it. It also starts and stops automatic and single-layout
 * printing. Main wires up the panel's controls and must run after FlowController is set, because
 * it reads preferences through it. A chosen layout goes from the list into SelectedFile, then
 * through UpdateLayout and LoadLayout into _currentLayoutFile. UpdateLayoutPreview then renders it
 * on a background STA thread guarded by a lock, and LoadLayoutPreview shows the result on the UI
 * thread. Auto-print state is kept both in the chkAutoPrint checkbox and in the AutoPrintLayout
 * preference, and each turn-on or turn-off path sets the two separately.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using NLog;
using Flow.Designer.Lib.Service;
using Flow.Controller.Project;
using Flow.Designer.Model;
using Flow.Designer.Model.Project;
using Flow.Designer.Model.Settings;
using Flow.Lib.Helpers;
using Flow.Lib.Persister;
using Flow.Schema.LinqModel.DataContext;
using Flow.Service;
using Flow.View.Capture;
using Flow.Lib;
using Flow.View.Dialogs;
using Flow.Schema.Utility;
using Label = System.Windows.Controls.Label;
using Size = System.Windows.Size;
using Subject = Flow.Schema.LinqModel.DataContext.Subject;
using System.Windows.Controls.Primitives;

namespace Flow.Controller.Capture
{
    public class LayoutPreviewController
    {
        #region Members

        /// <summary>
        /// One logger shared by every instance of the controller.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set after the first click on btnLayouts, so later clicks reuse the list that is already
        /// built instead of rescanning the folder.
        /// </summary>
        private bool layoutlistloaded = false;
        /// <summary>
        /// The project whose SubjectList and preview-checkbox handlers were last attached in
        /// LoadLayout; comparing its FlowProjectGuid stops the same project from getting a second
        /// set of handlers.
        /// </summary>
        private FlowProject appliedLayoutEventHandlers;
        /// <summary>
        /// The layout that the background render reads; it is set only by LoadLayout, so
        /// RenderLayoutPreviewToMs returns null until a layout has been loaded.
        /// </summary>
        private DisplayableFile _currentLayoutFile;
        /// <summary>
        /// The one subject image list whose ListChanged event is subscribed; it is swapped in
        /// RenderLayoutPreviewToMs so that only the current subject's image changes trigger a
        /// re-render.
        /// </summary>
        private System.Data.Linq.EntitySet<SubjectImage> _watchedImageList;
        private TaskScheduler _ui;

        #endregion

        #region Properties

        private TemplatePreviewPanel TemplatePreviewPanel { get; set; }
        public FlowController FlowController { get; set; }
        /// <summary>
        /// A single "Refreshing..." placeholder, created once in Main and re-added to the preview
        /// surface each time a render starts.
        /// </summary>
        private TextBlock _workingTextBlock { get; set; }

        #endregion

        #region Event Triggers

        /// <summary>
        /// Must be called once, after FlowController is assigned; pnl becomes the panel that every
        /// other method reads.
        /// </summary>
        public void Main(TemplatePreviewPanel pnl)
        {
            _workingTextBlock = new TextBlock
            {
                FontSize = 30.0,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Text = "Refreshing..."
            };

            TemplatePreviewPanel = pnl;
            pnl.btnLayouts.Click += new RoutedEventHandler(btnLayouts_Click);
            pnl.uxLayouts.MouseLeftButtonUp += new MouseButtonEventHandler(uxLayouts_MouseLeftButtonUp);
            pnl.chkAutoPrint.Click += new RoutedEventHandler(chkAutoPrint_Click);
            pnl.chkPreviewOn.Click += new RoutedEventHandler(chkPreviewOn_Click);
            pnl.btnRefreshLayout.Click += new RoutedEventHandler(btnRefreshLayout_Click);
            pnl.chkAutoPrint.IsChecked = false;
            pnl.btnPrint.Click += new RoutedEventHandler(btnPrint_Click);
            pnl.btnPrintConfig.Click += new RoutedEventHandler(btnPrintConfig_Click);

            // The handler is attached before Text is assigned, so the assignment below already
            // raises TextChanged, which parses the stored count and saves preferences.
            pnl.txtAutoPrintImageCount.TextChanged += new System.Windows.Controls.TextChangedEventHandler(txtAutoPrintImageCount_TextChanged);
            pnl.txtAutoPrintImageCount.Text = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayoutImageCount.ToString();

            // Auto print is always off after Main, and chkAutoPrint is also set unchecked above;
            // this change is not saved here, though the TextChanged save above happens earlier.
            if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayout == true)
            {
                FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayout = false;
            }

            // Any exception while preselecting the default layout is swallowed, so the rest of the
            // panel setup still finishes.
            try
            {
                PreLoadLayout();
            }
            catch { }

            pnl.uxLayouts.PreviewKeyDown += UxLayouts_PreviewKeyDown;
        }
        /// <summary>
        /// Index of the last jump within the matches for lastLetter; -1 means the next press starts
        /// at the first match.
        /// </summary>
        int lastIndex = -1;
        string lastLetter = "";
        /// <summary>
        /// Type-ahead for the layout list: each press of the same key moves to the next entry whose
        /// name starts with that key, and holding Ctrl moves backwards instead. For example, with
        /// three matches, pressing the same key from -1 gives 0, 1, 2 and then wraps to 0; with
        /// Ctrl held, the first press goes from -1 to -2, which wraps to 2.
        /// </summary>
        private void UxLayouts_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            string startLetter = e.Key.ToString().ToLower();
            // Folder entries are listed with a leading "[", so the same letter also matches folder
            // names.
            string startLetterDir = "[" + e.Key.ToString().ToLower();
            if (startLetter == "return")
            {
                LoadLayoutFromList();
                return;
            }

            // Pressing Ctrl on its own is ignored here, so it does not reset lastLetter and
            // cycling backwards with Ctrl keeps its place.
            if (startLetter == "leftctrl")
                return;

            // A new key starts the cycle over from the first match.
            if (lastLetter != startLetter)
            {
                lastIndex = -1;
                lastLetter = startLetter.ToLower();
            }

           

            // Only DisplayableFile items are searched, so plain-text entries such as "No Layouts
            // Found" never match.
            List<DisplayableFile> LayoutFiles = TemplatePreviewPanel.uxLayouts.Items
              .OfType<DisplayableFile>()
              .Where(item => (item.FileInfo.Name.ToString().ToLower().StartsWith(startLetter) || item.FileInfo.Name.ToString().ToLower().StartsWith(startLetterDir))).ToList();

            if (LayoutFiles.Count == 0)
                return;

            DisplayableFile found = null;

            if (LayoutFiles.Count ==1)
            {
                found = LayoutFiles.FirstOrDefault();
            }
            else
            {

              

                if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control)
                {
                    lastIndex--;
                    if (lastIndex < 0)
                        lastIndex = LayoutFiles.Count - 1;
                }
                else
                {
                    lastIndex++;
                    
                }

                // Covers forward wrap-around, and also an index left over from an earlier, longer
                // match list.
                if (LayoutFiles.Count <= lastIndex)
                    lastIndex = 0;
            

                found = LayoutFiles[lastIndex];
                Console.WriteLine(lastIndex);
            }
            if (found != null)
            {
                // The matches are a filtered copy, so the real position in the list box has to be
                // looked up before it can be selected.
                var index = TemplatePreviewPanel.uxLayouts.Items.IndexOf(found);

                TemplatePreviewPanel.uxLayouts.SelectedIndex = index;
                TemplatePreviewPanel.uxLayouts.ScrollIntoView(found);
            }

        }

        /// <summary>
        /// Preselects the project's default capture layout, taking only its file name and looking
        /// it up in FlowContext.FlowLayoutsDirPath; nothing happens if no default is set or the
        /// file does not exist there. It sets SelectedFile and the label but does not render a
        /// preview.
        /// </summary>
        public void PreLoadLayout()
        {
            if (!string.IsNullOrEmpty(FlowController.ProjectController.CustomSettings.DefaultCaptureLayout))
            {
                logger.Info("a");
                string fileLocation = Path.Combine(FlowContext.FlowLayoutsDirPath, Path.GetFileName(FlowController.ProjectController.CustomSettings.DefaultCaptureLayout));
                FileInfo layoutFile = new FileInfo(fileLocation);
                logger.Info("b");
                if (layoutFile.Exists)
                {
                    logger.Info("c");
                    // The list has to be filled before the loop below can find the layout's
                    // position in it.
                    LoadLayoutsMenu();
                    logger.Info("d");
                    DisplayableFile displayableFileObject = new DisplayableFile(layoutFile);
                    SelectedFile = displayableFileObject;
                    logger.Info("e");
                    logger.Info("e1");
                    logger.Info("e2");
                    TemplatePreviewPanel.lblSelectedFile.Content = SelectedFile.FileInfo.Name;
                    logger.Info("e3");

                    logger.Info("f");
                    // Counts only DisplayableFile items until it reaches the one whose name
                    // matches, and uses that count as the index to select.
                    int itemIndex = -1;
                    foreach (object item in TemplatePreviewPanel.uxLayouts.Items.SourceCollection)
                    {
                        logger.Info("g");
                        if (item.GetType() == typeof(DisplayableFile))
                        {
                            logger.Info("h");
                            DisplayableFile file = (DisplayableFile)item;
                            itemIndex++;
                            if (file.FileInfo.Name == layoutFile.Name)
                            {
                                break;
                            }
                        }
                    }
                    logger.Info("i");
                    if (itemIndex > -1)
                    {
                        TemplatePreviewPanel.uxLayouts.SelectedIndex = itemIndex;
                    }
                    logger.Info("j");
                }
            }
        }

        /// <summary>
        /// Ignores clicks that leave nothing selected, such as clicks on empty space in the list.
        /// </summary>
        private void uxLayouts_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if ((sender as ListBox).SelectedIndex < 0)
            {
                return;
            }

            if (TemplatePreviewPanel.uxLayouts.SelectedItem == null)
            {
                return;
            }

            LoadLayoutFromList();
        }

        /// <summary>
        /// Acts on the selected entry: "..", "-----" and "[folder]" entries change or reload the
        /// listed folder and clear the selection, and any other file becomes the chosen layout, is
        /// rendered, and focus returns to the capture search.
        /// </summary>
        private void LoadLayoutFromList()
        {
            ListBox layoutsDropDown = TemplatePreviewPanel.uxLayouts;


            if (TemplatePreviewPanel.uxLayouts.SelectedItem == null || TemplatePreviewPanel.uxLayouts.SelectedItem.GetType() != typeof(DisplayableFile))
                return;

            FileInfo layoutFileInfo = (TemplatePreviewPanel.uxLayouts.SelectedItem as DisplayableFile).FileInfo;

            // Moves TempLayoutDir up one folder; LoadLayoutsMenu pulls it back to the layouts root
            // if this goes above it.
            if (layoutFileInfo.Name.StartsWith(".."))
            {
                TempLayoutDir = Directory.GetParent(TempLayoutDir).FullName;
                LoadLayoutsMenu();
                layoutsDropDown.SelectedIndex = -1;
                layoutsDropDown.Focus();
                return;
            }

            if (layoutFileInfo.Name.StartsWith("-----"))
            {

                LoadLayoutsMenu();
                layoutsDropDown.SelectedIndex = -1;
                layoutsDropDown.Focus();
                return;
            }

            // Folder entries are named like "[Sub]": Substring(1, Length - 2) removes the
            // brackets, giving "Sub", which is then combined with the entry's directory.
            if (layoutFileInfo.Name.StartsWith("["))
            {
                TempLayoutDir = Path.Combine(layoutFileInfo.DirectoryName, layoutFileInfo.Name.Substring(1, layoutFileInfo.Name.Length - 2));
                LoadLayoutsMenu();
                layoutsDropDown.SelectedIndex = -1;
                layoutsDropDown.Focus();
                return;
            }

            SelectedFile = layoutsDropDown.SelectedItem as DisplayableFile;
            // Also hands the choice to the capture controller so that it knows the current layout.
            FlowController.CaptureController.CurrentSelectedLayout = SelectedFile;

            TemplatePreviewPanel.lblSelectedFile.Content = SelectedFile.FileInfo.Name;

            UpdateLayout();


            //Move Cursor Back  to Search
            TemplatePreviewPanel.layoutPopup.IsOpen = false;
            FlowController.CaptureController.SetSearchFocus();
        }

        /// <summary>
        /// Stores the auto-print image count only when the text parses as an Int16. Any other text,
        /// such as "abc", an empty box or "40000" (out of the Int16 range), is replaced with the
        /// stored value, and that replacement raises this handler again with valid text.
        /// </summary>
        private void txtAutoPrintImageCount_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var typedText = TemplatePreviewPanel.txtAutoPrintImageCount.Text;
            short result = 0;
            if (Int16.TryParse(typedText, out result))
            {
                FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayoutImageCount = (int)Convert.ToInt16(result);
                FlowController.ProjectController.FlowMasterDataContext.SavePreferences();
            }
            else
            {
                TemplatePreviewPanel.txtAutoPrintImageCount.Text = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayoutImageCount.ToString();
            }
            logger.Info("Auto Print image count set to {0}", FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayoutImageCount);
        }

     


        /// <summary>
        /// The list is built on the first click only; later folder changes reload it through
        /// LoadLayoutFromList.
        /// </summary>
        private void btnLayouts_Click(object sender, RoutedEventArgs e)
        {
            if (!layoutlistloaded)
            {
                LoadLayoutsMenu();
            }
            layoutlistloaded = true;
        }

        /// <summary>
        /// For green-screen projects, the current subject's green-screen cache is cleared first, so
        /// that the re-render below does not reuse cached output.
        /// </summary>
        private void btnRefreshLayout_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Refresh Layout button");
            Subject currentSubject = FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem;
            if (currentSubject != null && FlowController.ProjectController.CurrentFlowProject.IsGreenScreen == true)
            {
                currentSubject.ClearGSCache(null);
            }
            UpdateLayout();
        }

        /// <summary>
        /// Differs from btnPrint_Click only in clearing the auto-print controller's tempDialog
        /// before printing.
        /// </summary>
        private void btnPrintConfig_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Layout Preview Print button");
            FlowController.CaptureController.AutoPrintController.tempDialog = null;

            PrintOneLayout();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Layout Preview Print button");
            PrintOneLayout();
        }

        /// <summary>
        /// Prints the current subject once with the selected layout. The list's selected item is
        /// preferred, and SelectedFile is used only when the list has no selection. Any exception
        /// on the way ends in the same "select a layout" message.
        /// </summary>
        public void PrintOneLayout()
        {
            try
            {
                if (SelectedFile == null)
                {
                    // Asks for a layout only when nothing is chosen and the list still shows a
                    // "Select Layout" placeholder item.
                    if (TemplatePreviewPanel.uxLayouts.SelectedItem == null || TemplatePreviewPanel.uxLayouts.SelectedItem.GetType() == typeof(ComboBoxItem))
                    {
                        if (((ComboBoxItem)TemplatePreviewPanel.uxLayouts.SelectedItem).Content.ToString() == "Select Layout")
                        {
                            FlowMessageBox messageBox = new FlowMessageBox("Select A Layout", "Please select a layout before you Print.")
                            {
                                CancelButtonVisible = false
                            };
                            messageBox.ShowDialog();
                            return;
                        }
                    }
                }


                if (TemplatePreviewPanel.uxLayouts.SelectedItem == null)
                {
                    FlowController.CaptureController.AutoPrintController.StartOne(SelectedFile);
                }
                else
                {
                    FlowController.CaptureController.AutoPrintController.StartOne(TemplatePreviewPanel.uxLayouts.SelectedItem as DisplayableFile);
                }
                // Blocks the calling thread for two seconds between starting the one-off print and
                // queueing the subject for it.
                System.Threading.Thread.Sleep(2000);
                FlowController.CaptureController.AutoPrintController.ImageQueue.Enqueue(FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem);


            }
            catch (Exception)
            {
                FlowMessageBox messageBox = new FlowMessageBox("Select A Layout", "Please select a layout before you Print.")
                {
                    CancelButtonVisible = false
                };
                messageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Preferences are saved here because neither TurnOnAutoPrint nor TurnOffAutoPrint saves
        /// them itself.
        /// </summary>
        private void chkAutoPrint_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Layout Preview Auto Print checkbox");
            if (((CheckBox)e.Source).IsChecked == true)
            {
                TurnOnAutoPrint();
            }
            else
            {
                TurnOffAutoPrint();
            }
            FlowController.ProjectController.FlowMasterDataContext.SavePreferences();

        }

        public void TurnOffLayoutPreview()
        {
            TemplatePreviewPanel.chkPreviewOn.IsChecked = false;
        }

        /// <summary>
        /// Keeps the checkbox, the preference and the running auto-print controller in step, but
        /// leaves saving to the caller.
        /// </summary>
        public void TurnOffAutoPrint()
        {
            TemplatePreviewPanel.chkAutoPrint.IsChecked = false;
            logger.Info("Auto Print disabled");
            FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayout = false;
            FlowController.CaptureController.AutoPrintController.Stop();
        }

        /// <summary>
        /// The checkbox is ticked first and unticked again if no real layout is selected; in that
        /// case the preference and controller are also set off, so the three end in the same state
        /// either way.
        /// </summary>
        public void TurnOnAutoPrint()
        {
            TemplatePreviewPanel.chkAutoPrint.IsChecked = true;

            // A null selection, or the "Select Layout" placeholder item, both count as having no
            // layout.
            if (TemplatePreviewPanel.uxLayouts.SelectedItem == null ||
                TemplatePreviewPanel.uxLayouts.SelectedItem.GetType() == typeof(ComboBoxItem) && ((ComboBoxItem)TemplatePreviewPanel.uxLayouts.SelectedItem).Content.ToString() == "Select Layout")
            {
                FlowMessageBox messageBox = new FlowMessageBox("Select A Layout", "Please select a layout before you turn on Auto Print.")
                {
                    CancelButtonVisible = false
                };
                messageBox.ShowDialog();
                TemplatePreviewPanel.chkAutoPrint.IsChecked = false;
                FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayout = false;
                FlowController.CaptureController.AutoPrintController.Stop();
            }
            else
            {
                logger.Info("Auto Print enabled");
                FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayout = true;
                FlowController.CaptureController.AutoPrintController.Start(TemplatePreviewPanel.uxLayouts.SelectedItem as DisplayableFile);
            }
        }
        private void chkPreviewOn_Click(object sender, RoutedEventArgs e)
        {
            UpdateLayout();
        }
        #endregion

        /// <summary>
        /// The last layout chosen by the user or by PreLoadLayout; PrintOneLayout uses it when the
        /// list has no selection.
        /// </summary>
        public DisplayableFile SelectedFile { get; set; }

        #region ListBox Methods

        /// <summary>
        /// Handles a selection change like LoadLayoutFromList, except that it does not tell the
        /// capture controller about the choice or move focus to search, and it clears the selection
        /// before reloading the list.
        /// </summary>
        private void uxLayouts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            ListBox layoutsDropDown = (ListBox)e.Source;

            layoutsDropDown.Focus();



            if ((sender as ListBox).SelectedIndex < 0)
            {
                return;
            }

            if (TemplatePreviewPanel.uxLayouts.SelectedItem == null)
            {
                return;
            }

            FileInfo layoutFileInfo = (TemplatePreviewPanel.uxLayouts.SelectedItem as DisplayableFile).FileInfo;

            if (layoutFileInfo.Name.StartsWith(".."))
            {
                TempLayoutDir = Directory.GetParent(TempLayoutDir).FullName;
                layoutsDropDown.SelectedIndex = -1;
                LoadLayoutsMenu();
                layoutsDropDown.Focus();
                return;
            }

            if (layoutFileInfo.Name.StartsWith("-----"))
            {
                layoutsDropDown.SelectedIndex = -1;
                LoadLayoutsMenu();
                layoutsDropDown.Focus();
                return;
            }

            if (layoutFileInfo.Name.StartsWith("["))
            {
                TempLayoutDir = Path.Combine(layoutFileInfo.DirectoryName, layoutFileInfo.Name.Substring(1, layoutFileInfo.Name.Length - 2));
                layoutsDropDown.SelectedIndex = -1;
                LoadLayoutsMenu();
                layoutsDropDown.Focus();
                return;
            }

            SelectedFile = layoutsDropDown.SelectedItem as DisplayableFile;

            TemplatePreviewPanel.lblSelectedFile.Content = SelectedFile.FileInfo.Name;
            UpdateLayout();
            TemplatePreviewPanel.layoutPopup.IsOpen = false;

        }

        /// <summary>
        /// Re-renders only when preview is on. Auto print is stopped first, so a running print is
        /// not using a layout that is being replaced. Afterwards auto print is turned back on if
        /// the box is unticked and the project's event trigger setting 3 is set.
        /// </summary>
        private void UpdateLayout()
        {


            if (TemplatePreviewPanel.chkPreviewOn.IsChecked == true)
            {
                if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayout == true)
                {
                    FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayout = false;
                    FlowController.CaptureController.AutoPrintController.Stop();



                }

                // The selected item, not SelectedFile, is rendered; a non-file entry gives null,
                // and LoadLayout then does nothing.
                this.LoadLayout(TemplatePreviewPanel.uxLayouts.SelectedItem as DisplayableFile);



                if (TemplatePreviewPanel.chkAutoPrint.IsChecked == false &&
                    FlowController.ProjectController.CurrentFlowProject.GetEventTriggerSetting(3))
                {

                    TurnOnAutoPrint();


                }

            }
        }

        /// <summary>
        /// Rebuilds the list each time the drop-down opens, so files added on disk show up.
        /// </summary>
        private void uxLayouts_DropDownOpened(object sender, EventArgs e)
        {
            LoadLayoutsMenu();
        }

        /// <summary>
        /// The folder currently shown in the layout list; it is empty until the first load, and it
        /// is changed by "..", "[folder]" and PreLoadLayout paths through LoadLayoutsMenu.
        /// </summary>
        public string TempLayoutDir { get; set; }




        /// <summary>
        /// Rebuilds the list box for TempLayoutDir, starting at the layouts directory from
        /// preferences. A folder path shorter than that root (after ".." goes above it) is reset to
        /// the root, so browsing can never leave the layouts tree.
        /// </summary>
        protected void LoadLayoutsMenu()
        {
            if (string.IsNullOrEmpty(TempLayoutDir))
                TempLayoutDir = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Layout.LayoutsDirectory;

            if (TempLayoutDir.Length < FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Layout.LayoutsDirectory.Length)
                TempLayoutDir = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Layout.LayoutsDirectory;

            // The service clears the current items, adds a DisplayableFile for each file it
            // reports, and adds the plain string "No Layouts Found" when there are none; that
            // string is skipped by the type checks in the selection handlers.
            new LoadLayoutsListService()
                .ItemsToRemoveAre(TemplatePreviewPanel.uxLayouts.Items)
                .WhenNoFilesFound(() => TemplatePreviewPanel.uxLayouts.Items.Add("No Layouts Found"))
                .ForEachFileFound((FileInfo layoutFile) =>
                {
                    TemplatePreviewPanel.uxLayouts.Items.Add(new DisplayableFile(layoutFile));
                }).LoadLayouts(this.TempLayoutDir);


        }
        #endregion

        #region Render layout to stream for Preview and Print


        /// <summary>
        /// Records the layout for the background render and, once per project, subscribes to
        /// subject changes and to the preview checkbox being ticked, so that either one re-renders
        /// the preview. A null layout leaves everything unchanged.
        /// </summary>
        protected void LoadLayout(DisplayableFile layoutFile)
        {
            if (layoutFile == null)
            {
                return;
            }
            _currentLayoutFile = layoutFile;
            FlowProject currentProject = FlowController.ProjectController.CurrentFlowProject;
            // A project switch is detected by its Guid, so a new project gets its own handlers
            // while a repeated call for the same project adds none.
            if (appliedLayoutEventHandlers == null || currentProject.FlowProjectGuid != appliedLayoutEventHandlers.FlowProjectGuid)
            {
                if (currentProject.SubjectList != null)
                {
                    currentProject.SubjectList.CurrentChanged += (object s, EventArgs<Subject> e) =>
                    {
                        UpdateLayoutPreview();
                    };

                    TemplatePreviewPanel.chkPreviewOn.Checked += (object s, RoutedEventArgs e) =>
                    {
                        UpdateLayoutPreview();
                    };
                }
            }
            appliedLayoutEventHandlers = currentProject;
            UpdateLayoutPreview();
        }

        /// <summary>
        /// Render the selected layout with Linq image data
        /// </summary>
        public void UpdateLayoutPreview()
        {
            // Rendering is skipped while the capture screen is hidden, and it is not run later
            // when the screen is shown again.
            if (FlowController.IsCaptureVisible == false)
            {
                return;
            }
            if (TemplatePreviewPanel.chkPreviewOn.IsChecked == true)
            {
                // Invoke runs synchronously, so the placeholder is already on screen before the
                // background render starts.
                TemplatePreviewPanel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate ()
                {


                    TemplatePreviewPanel.uxPreviewSurface.Children.Clear();
                    TemplatePreviewPanel.uxPreviewSurface.Children.Add(_workingTextBlock);
                });

                logger.Info("About to run Renderlayout to ms in backgrond");
                this.RunInBackground(delegate ()
                {
                    return this.RenderLayoutPreviewToMs();
                }, delegate (MemoryStream s)
                {
                    this.LoadLayoutPreview(s);
                });
            }
        }

        /// <summary>
        /// Loads a designer layout from XML and fills it with the project's image types and dynamic
        /// fields, in the same way as RenderLayoutPreviewToMs, but with an optional designer
        /// subject supplied by the caller instead of the current one.
        /// </summary>
        public static Layout BuildLayoutFromFile(string xmlFile, ProjectController controller, Flow.Designer.Model.Project.Subject sub = null)
        {
            var designerLayout = ObjectSerializer.FromXmlFile<Layout>(xmlFile);
            designerLayout.ImageTypes = ImageTypes.Build(controller.FlowMasterDataContext, controller.CurrentFlowProject);
            designerLayout.DesignerDynamicFields =
                  DesignerDynamicFields.Build(controller.CurrentFlowProject);
            if (sub != null)
            {
                designerLayout.Subject = sub;
            }
            return designerLayout;
        }


        /// <summary>
        /// Processes pending Windows Forms messages on the calling thread.
        /// </summary>
        private static void DoEvents()
        {
            System.Windows.Forms.Application.DoEvents();
        }



        /// <summary>
        /// Lets only one preview render run at a time; see RunInBackground.
        /// </summary>
        object _generatePreviewLock = new object();


        /// <summary>
        /// Runs action on a new background STA thread, which WPF needs to build the canvas, and
        /// passes its result to onSuccess on the preview surface's dispatcher. After a 100 ms pause
        /// the lock is tried without waiting, so a request that arrives while another render holds
        /// it is dropped, not queued, and the screen shows whatever the running render produces.
        /// </summary>
        public void RunInBackground<T>(Func<T> action, Action<T> onSuccess)
        {
            Thread thread = new Thread(delegate ()
            {
                Thread.Sleep(100);
                if (Monitor.TryEnter(_generatePreviewLock))
                {
                    try
                    {
                        var result = action();
                        TemplatePreviewPanel.uxPreviewSurface.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate ()
                        {
                            onSuccess(result);
                        });
                    }
                    catch (Exception ex)
                    {
                        // Errors are shown through the dispatcher because a message box opened
                        // from this thread would not belong to the UI thread.
                        TemplatePreviewPanel.uxPreviewSurface.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate ()
                        {
                            MessageBox.Show("Error: " + ex.ToString());
                        });
                        logger.ErrorException("Exception occured", ex);
                    }
                    Monitor.Exit(_generatePreviewLock);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }



        /// <summary>
        /// Builds the layout from the current file with the current subject, if there is one, and
        /// renders it to an in-memory JPEG. It returns null when no layout is loaded or when
        /// anything fails, and in that case LoadLayoutPreview leaves the placeholder in place.
        /// </summary>
        private System.IO.MemoryStream RenderLayoutPreviewToMs()
        {
            if (_currentLayoutFile == null)
            {
                return null;
            }
            try
            {
                FlowProject currentProject = FlowController.ProjectController.CurrentFlowProject;
                Layout layout = ObjectSerializer.FromXmlFile<Layout>(_currentLayoutFile.FileInfo.FullName);
                layout.ImageTypes = ImageTypes.Build(this.FlowController.ProjectController.FlowMasterDataContext, currentProject);
                layout.DesignerDynamicFields = DesignerDynamicFields.Build(currentProject);
                Subject currentSubject;
                if (currentProject.SubjectCount > 0 && currentProject.SubjectList.CurrentItem != null)
                {
                    currentSubject = currentProject.SubjectList.CurrentItem;
                    var imageList = currentSubject.SubjectImages.ToList();
                    // Moves the ListChanged subscription to the new subject's image list, so that
                    // adding or removing images re-renders the preview; the old list is
                    // unsubscribed first, so that only one list can trigger.
                    if (currentSubject.SubjectImages != _watchedImageList)
                    {
                        if (_watchedImageList != null)
                            _watchedImageList.ListChanged -= SubjectImages_ListChanged;
                        currentSubject.SubjectImages.ListChanged += SubjectImages_ListChanged;
                        _watchedImageList = currentSubject.SubjectImages;
                    }
                    layout.Subject = currentSubject.ToDesignerSubject();
                }

                // The same value, 300, is passed both to ToCanvas and to the JPEG render.
                Canvas canvasFromLayout = layout.ToCanvas(300, Flow.Designer.Lib.Service.LayoutRenderQuality.Normal);
                logger.Info("We have out Canvas, starting memory stream");

                var imageToPrint = new MemoryStream();
                FrameworkElementRenderService frameworkElementRenderService = new FrameworkElementRenderService(null);
                frameworkElementRenderService.RenderToJpegStream(canvasFromLayout, 300, imageToPrint);
                logger.Info("gonna return the memory stream");
                // The canvas is emptied once its pixels are in the stream; the stream is returned
                // with its position at the end, and LoadLayoutPreview rewinds it.
                canvasFromLayout.Children.Clear();
                return imageToPrint;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error: " + ex.ToString());
                logger.ErrorException("Exception occured", ex);
                return null;
            }
        }

        private void SubjectImages_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            UpdateLayoutPreview();
        }

        /// <summary>
        /// Shows a rendered JPEG stream on the preview surface, replacing the placeholder. The temp
        /// directory is cleared on every call, even when there is nothing to show.
        /// </summary>
        private void LoadLayoutPreview(MemoryStream ms)
        {
            FlowContext.ClearTempDirectory();
            if (ms == null)
            {
                return;
            }
            try
            {
                // Rewinds the stream, because rendering left its position at the end.
                ms.Position = 0;
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                // OnLoad decodes the whole image during EndInit, which is what allows the stream
                // to be closed and disposed right after.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = ms;
                bmp.EndInit();
                ms.Close();
                ms.Dispose();

                System.Windows.Controls.Image llImage = new System.Windows.Controls.Image();
                llImage.BeginInit();
                llImage.Source = bmp;
                llImage.EndInit();
                TemplatePreviewPanel.uxPreviewSurface.Children.Clear();
                TemplatePreviewPanel.uxPreviewSurface.Children.Add(llImage);

                bmp = null;
                // Forces a collection after each preview, since each render leaves a full-size
                // bitmap behind.
                GC.Collect();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error: " + ex.ToString());
                logger.ErrorException("Exception occurred", ex);
            }
        }


        #endregion

        /// <summary>
        /// Only turns off and saves the preference; the checkbox and the running
        /// AutoPrintController are left as they are.
        /// </summary>
        public void StopAutoPrint()
        {
            FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayout = false;
            FlowController.ProjectController.FlowMasterDataContext.SavePreferences();
        }

    }
}
