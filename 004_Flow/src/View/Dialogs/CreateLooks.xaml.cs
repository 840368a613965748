/*
 * Renders each chosen layout file for one or all subjects and attaches each result to its subject
 * as a new image. The constructor gathers the ".lyt" files, and the add and remove handlers keep
 * LookLayouts in preferences in step with the picker. buttonCreateLooks_Click asks for
 * confirmation, then runs a BackgroundWorker. The worker loops over subjects and layouts and
 * marshals each render, through RenderLayoutPreviewToMs, and each image assignment back to the
 * main dispatcher. CancelClicked is the only signal that stops the worker loop, and
 * RunWorkerCompleted reports the outcome and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Flow.Controller.Project;
using Flow.Designer.Lib.Service;
using Flow.Designer.Model;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Lib.Persister;
using Flow.Schema.LinqModel.DataContext;
using NLog;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// Interaction logic for CreateLooks.xaml
    /// </summary>
    public partial class CreateLooks : System.Windows.Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        ProjectController ProjectController { get; set; }

        /// <summary>
        /// Set by Cancel and read by the worker before each subject and each layout. A layout that
        /// is already rendering still finishes.
        /// </summary>
        private bool CancelClicked = false;

        public CreateLooks(ProjectController pc)
        {
            this.ProjectController = pc;
            // DataContext is set before InitializeComponent so that XAML bindings to AllLayouts
            // and LookLayouts resolve at load.
            this.DataContext = this.ProjectController;
            logger.Info("Create Look Dialog");
            // LookLayouts is created here so that the add, remove and count code later can use it
            // without null checks.
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.LookLayouts == null)
            {
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.LookLayouts = new List<string>();
            }
            var layoutDir = FlowContext.FlowLayoutsDirPath;
            // A non-empty layouts directory from preferences overrides the default FlowContext
            // directory.
            if (!string.IsNullOrEmpty(ProjectController.FlowMasterDataContext.PreferenceManager.Layout.LayoutsDirectory))
                layoutDir = ProjectController.FlowMasterDataContext.PreferenceManager.Layout.LayoutsDirectory;
            // Only paths ending in ".lyt" are kept, sorted as strings, and are filled in before
            // InitializeComponent so the combo box sees them.
            ProjectController.AllLayouts = IOUtil.DirSearch(layoutDir).Where(s => s.EndsWith(".lyt")).ToList();
            ProjectController.AllLayouts.Sort();

            this.InitializeComponent();

            // The preference preselects the "current subject" radio button. Otherwise the XAML
            // default stays in effect.
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Edit.CreateLooks_OneSubject)
            {
                this.rdoCurrent.IsChecked = true;
            }

        }

        private void buttonOkay_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Okay button on login box");
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel button on login box");
            // The flag is set before DialogResult so a running worker loop stops at its next
            // check.
            CancelClicked = true;
            this.DialogResult = false;
        }

        private void buttonCreateLooks_Click(object sender, RoutedEventArgs e)
        {
            //First ask for confirmation
            var numSubs = ProjectController.CurrentFlowProject.SubjectList.View.Count;
            var CurrentSub = ProjectController.CurrentFlowProject.SubjectList.CurrentItem;
            bool doCurrent = false;
            if (rdoAll.IsChecked == true)
            {
                FlowMessageBox fmbox = new FlowMessageBox("Create Looks", "Are you sure you want to create looks for all " + numSubs + " subjects ?");
                var result = fmbox.ShowDialog();
                if (result == false)
                {
                    return;
                }
            }
            if(rdoCurrent.IsChecked == true)
            {
                FlowMessageBox fmbox = new FlowMessageBox("Create Looks", "Are you sure you want to create looks for the current subject?");
                var result = fmbox.ShowDialog();
                if (result == false) {
                    return;
                }
                doCurrent = true;
                numSubs = 1;
            };

            // The layout check runs after confirmation, so a user may confirm and then learn that
            // no layout is selected.
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.LookLayouts.Count == 0)
            {
                
                var fmbox = new FlowMessageBox("Create Looks", "First you must select a layout");
                fmbox.CancelButtonVisible = false;
                fmbox.ShowDialog();
                return;
            }

            _this.Width = 680;
            // The progress range runs from 0 to numSubs in steps of 1. prog.Step runs once per
            // subject processed, including subjects with no images.
            var prog = new NotificationProgressInfo("Creating Looks from Layouts",0, numSubs,1,"Creating looks for subjects {0} of {1}");
            prog.Display();

            var bw = new BackgroundWorker()
            {
                WorkerReportsProgress = true
            };
            // The whole loop runs on the worker thread, but each UI object, render and database
            // submit happens inside MainDispatcher.Invoke, which blocks until the main thread has
            // run it.
            bw.DoWork += (o, args) =>
            {
                // FirstImageAsPrimary is temporarily set to the opposite of
                // CreateLooks_ForceNewPrimary while images are assigned, and the saved value is
                // written back after the loop.
                var allowOverlayPrimary = ProjectController.FlowMasterDataContext.PreferenceManager.Capture.FirstImageAsPrimary;
                if (ProjectController.FlowMasterDataContext.PreferenceManager.Edit.CreateLooks_ForceNewPrimary)
                {
                    ProjectController.FlowMasterDataContext.PreferenceManager.Capture.FirstImageAsPrimary = false;
                } else {
                    ProjectController.FlowMasterDataContext.PreferenceManager.Capture.FirstImageAsPrimary = true;
                }
                Subject prevSubject = null;
                foreach (Subject subj in ProjectController.CurrentFlowProject.SubjectList.View)
                {
                    if(CancelClicked)
                    {
                        break;
                    }
                    // With doCurrent, only the subject that was current when the button was
                    // clicked is processed. Skipped subjects also leave prevSubject unchanged.
                    if (doCurrent && subj != CurrentSub)
                        continue;
                    ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                    {
                        prog.Step();
                    });
                    
                    if (subj.ImageList.Count > 0)
                    {
                        // counter numbers the output files per subject. For ticket code "A1" with
                        // two layouts, the files are A1_1.jpg and A1_2.jpg in the temp directory.
                        int counter = 0;
                        foreach (var layoutPath in ProjectController.FlowMasterDataContext.PreferenceManager.Application.LookLayouts)
                        {
                            if (CancelClicked)
                            {
                                break;
                            }
                            counter++;

                            var l = new FileInfo(layoutPath);

                            // The layout is read here only to choose the output format.
                            // RenderLayoutPreviewToMs reads the same file again for rendering.
                            var layout = ObjectSerializer.FromXmlFile<Flow.Designer.Model.Layout>(l.FullName);
                            var dopng = false;
                            var newImagePath = Path.Combine(FlowContext.FlowTempDirPath, subj.TicketCode + "_" + counter + ".jpg");

                            // A background that is not fully opaque is saved as PNG so
                            // transparency survives. RenderLayoutPreviewToMs makes the same check,
                            // so the encoder and the extension agree.
                            if (layout.BackgroundColor.A < 255)
                            {
                                dopng = true;
                                newImagePath = newImagePath.Replace(".jpg", ".png");
                            }
                            ProjectController.CurrentFlowProject.MainDispatcher.Invoke(
                                System.Windows.Threading.DispatcherPriority.Normal,
                                    new Action(
                                    delegate
                                    {
                                        var dL = new DisplayableFile(l);
                                        String gsBg = null;
                                        // The temp directory is cleared before this render writes
                                        // newImagePath, so the file survives until the assignment
                                        // step deletes it.
                                        FlowContext.ClearTempDirectory();
                                        using(var ms = this.RenderLayoutPreviewToMs(subj, null, dL, gsBg))
                                        {
                                            // A failed render returns null. The next step then
                                            // finds no file and skips this layout for this
                                            // subject.
                                            if (ms == null)
                                                return;
                                            using (var bm = new Bitmap(ms))
                                            {
                                                if (dopng == false)
                                                {
                                                    // Without an explicit format, Save picks the encoder
                                                    // itself. Only the transparent case forces PNG.
                                                    bm.Save(newImagePath);
                                                } else
                                                {
                                                    bm.Save(newImagePath, ImageFormat.Png);
                                                }
                                                ms.Close();
                                                ms.Dispose();
                                                bm.Dispose();
                                            }
                                        };
                                    }));
                            Thread.Sleep(50);
                            ProjectController.CurrentFlowProject.MainDispatcher.Invoke(
                                System.Windows.Threading.DispatcherPriority.Normal,
                                new Action(
                                    delegate
                                    {
                                        if (!File.Exists(newImagePath))
                                            return;
                                        // The rendered file is attached to the subject, and the
                                        // change is submitted at once, so each look is stored even
                                        // if a later layout fails.
                                        var devImage =  ProjectController.AssignImage(subj, newImagePath);
                                        ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                                        if (devImage != null)
                                        {
                                            // The newest look is shown as a live preview in the
                                            // dialog while the loop continues.
                                            imgSample.Source = devImage.Thumbnail;
                                            devImage.GreenScreenSettings = null;
                                        }
                                        // The temp file is deleted once AssignImage has returned,
                                        // so at most one look file is in the temp directory at a
                                        // time.
                                        File.Delete(newImagePath);
                                    }
                                    ));


                        }


                    }
                    // Images are released one subject behind: the previous subject's images are
                    // disposed after the current subject is done. The last subject processed is
                    // not released here.
                    if(prevSubject != null)
                    {
                        foreach (SubjectImage subjImage in prevSubject.SubjectImages)
                        {
                            subjImage.DisposeImages();
                        }
                    }
                    prevSubject = subj;
                }

                ProjectController.FlowMasterDataContext.PreferenceManager.Capture.FirstImageAsPrimary = allowOverlayPrimary;
                return;
            };
            bw.RunWorkerCompleted += (o, args) =>
            {
                // RunWorkerCompleted runs on the thread that started the worker, so prog and
                // DialogResult can be touched directly here.
                if (args.Error != null)
                {
                    logger.ErrorException("Exception occurred", args.Error);
                    prog.Complete("Error Creating Looks");
                }
                else
                {
                    prog.Complete("Done Creating Looks");
                }
                // Setting DialogResult throws once the window is no longer an open dialog, for
                // example after Cancel has already closed it. The exception is ignored.
                try
                {
                    DialogResult = args.Error == null;
                }
                catch { }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Builds the layout as a canvas for one subject and encodes it into a new MemoryStream, as
        /// PNG when the background is translucent and as JPEG otherwise. The caller owns and
        /// disposes the stream. Null means there was no layout file or the render failed.
        /// </summary>
        private MemoryStream RenderLayoutPreviewToMs(Subject curSubject, SubjectImage orderedSubjectImage,
    DisplayableFile _currentLayoutFile, String gsBg)
        {
            if (_currentLayoutFile == null) return null;

            try
            {
                var l = ObjectSerializer.FromXmlFile<Layout>(_currentLayoutFile.FileInfo.FullName);
                // The image types and dynamic fields are rebuilt from the current project on every
                // call, so the layout reflects the project's current state.
                l.ImageTypes = Flow.Designer.Model.Project.ImageTypes.Build(ProjectController.FlowMasterDataContext,
                    ProjectController.CurrentFlowProject);
                l.DesignerDynamicFields = Flow.Designer.Model.Project.DesignerDynamicFields.Build(ProjectController.CurrentFlowProject);
                l.OrderedSubjectImage = orderedSubjectImage;
                // The green-screen background is replaced only when a non-empty path is passed.
                // CreateLooks passes null, so the layout keeps its own.
                if (!string.IsNullOrEmpty(gsBg))
                    l.GreenScreenBackground = gsBg;


                // The subject is attached only when the project has at least one subject.
                // Otherwise the layout renders without subject data.
                if (ProjectController.CurrentFlowProject.SubjectCount > 0)
                {
                    var s = curSubject;
                    var si = s.SubjectImages;

                    l.Subject = s.ToDesignerSubject();

                }

                // The same value, 300, is passed to ToCanvas and to both render calls, so the
                // canvas and the output image use matching resolution.
                var cv = l.ToCanvas(300);
                var ms = new MemoryStream();
                if (l.BackgroundColor.A < 255)
                {
                    var service = new FrameworkElementRenderService(null);
                    service.RenderToImageStream(cv, 300, ms, new System.Windows.Media.Imaging.PngBitmapEncoder());
                }
                else
                {
                    var service = new FrameworkElementRenderService(null);
                    service.RenderToJpegStream(cv, 300, ms);
                }

                // The canvas children are cleared after encoding, so the encoded stream does not
                // depend on them.
                cv.Children.Clear();
                return ms;
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box and the method returns null. The caller,
                // running on the dispatcher, skips this layout and continues the loop.
                System.Windows.MessageBox.Show("Error: " + ex.ToString());
                logger.ErrorException("Exception occurred", ex);
                return null;
            }
        }

        private void btnAddLayoutb_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the layout path from the item template. Adding
            // the same path twice is allowed and renders it twice.
            var l = (sender as System.Windows.Controls.Button).DataContext as string;
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.LookLayouts.Add(l);
            cmbAllLayoutsb.IsDropDownOpen = false;
            // LookLayouts is a plain List and raises no change notifications, so ItemsSource is
            // reset to null and assigned again to force the combo box to redraw.
            cmbSelectedLayoutsb.ItemsSource = null;
            cmbSelectedLayoutsb.ItemsSource = ProjectController.FlowMasterDataContext.PreferenceManager.Application.LookLayouts;


        }

        private void btnShowLayoutsb_Click(object sender, RoutedEventArgs e)
        {
            cmbAllLayoutsb.IsDropDownOpen = !cmbAllLayoutsb.IsDropDownOpen;
        }

        private void btnRemoveLayoutb_Click(object sender, RoutedEventArgs e)
        {
            var l = (sender as System.Windows.Controls.Button).DataContext as string;
            // Remove drops only the first occurrence of the path, so one duplicate entry stays.
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.LookLayouts.Remove(l);
            cmbSelectedLayoutsb.ItemsSource = null;
            cmbSelectedLayoutsb.ItemsSource = ProjectController.FlowMasterDataContext.PreferenceManager.Application.LookLayouts;

        }

        private void TextBlockb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking a layout's text has the same effect as its add button: the path is
            // appended, the dropdown closes and the selected list is rebound.
            var l = (sender as System.Windows.Controls.TextBlock).DataContext as string;
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.LookLayouts.Add(l);
            cmbAllLayoutsb.IsDropDownOpen = false;
            cmbSelectedLayoutsb.ItemsSource = null;
            cmbSelectedLayoutsb.ItemsSource = ProjectController.FlowMasterDataContext.PreferenceManager.Application.LookLayouts;

        }

    }
        
}
