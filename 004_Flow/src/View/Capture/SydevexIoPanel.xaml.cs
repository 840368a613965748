/*
 * Hosts a WebView2 browser that shows the current project, and where possible the current subject,
 * on the web app chosen in cmbApps. The FlowController is taken from DataContext on Loaded or when
 * the browser first becomes visible, and the loaded flag ensures the project, subject-list and
 * project-list events are subscribed only once. InitWebviewAsync builds the address from the
 * project and subject IDs and navigates. It runs on Loaded, on first visibility, on each app
 * choice, and on subject changes while auto-load is checked.
 */
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Flow.Lib.Preferences;
using Flow.Controller;
using Flow.Schema;
using Microsoft.Web.WebView2.Core;
using System.Runtime.Remoting.Contexts;

namespace Flow.View.Capture
{
    public partial class SydevexIoPanel : UserControl, INotifyPropertyChanged
    {
        private FlowController _flowController;
        public FlowController FlowController
        {
            get { return _flowController; }
            set { 
                // A non-null controller also refreshes the cached preference manager; setting null
                // clears the controller but keeps the previous preference manager.
                _flowController = value;
                if (_flowController != null)
                {
                    PreferenceManager = _flowController.ProjectController.FlowMasterDataContext.PreferenceManager;
                }
            }
        }

        /// <summary>
        /// loaded keeps the event subscriptions from being added twice. initied limits browser-core
        /// setup to the first pass and is set after any InitWebviewAsync pass that does not throw.
        /// </summary>
        private bool loaded = false;
        private bool initied = false;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void SendPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private PreferenceManager PreferenceManager { get; set; }

        public SydevexIoPanel()
        {
            if (this.DataContext != null)
            {
                FlowController = (this.DataContext as CaptureDockPanel).FlowController;
            }

            InitializeComponent();
        }

        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            // When no controller is set yet, DataContext must be a CaptureDockPanel; another type
            // makes the as-cast null and this line throws.
            if (FlowController == null)
            {
                FlowController = (this.DataContext as CaptureDockPanel).FlowController;
            }
            if (!loaded && FlowController != null)
            {
                InitiEventHandlers();
                loaded = true;
            }
            InitWebviewAsync();
        }
        private void InitiEventHandlers()
        {
            FlowController.ProjectController.PropertyChanged +=
                new PropertyChangedEventHandler(ProjectController_PropertyChanged);

            FlowController.ProjectController.CurrentFlowProject.PropertyChanged +=
                new PropertyChangedEventHandler(CurrentProject_PropertyChanged);

            FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentChanged +=
                new EventHandler<Lib.Helpers.EventArgs<Subject>>(SubjectList_CurrentChanged);

            FlowController.ProjectController.FlowMasterDataContext.FlowProjectList.CurrentChanged +=
                new EventHandler<Lib.Helpers.EventArgs<FlowProject>>(ProjectList_CurrentChanged);
        }

        /// <summary>
        /// Removal builds new delegates, but C# matches handlers by target and method, so these
        /// remove the ones InitiEventHandlers added to the same sources; removing a handler that is
        /// not present does nothing.
        /// </summary>
        private void UnInitiEventHandlers()
        {
            FlowController.ProjectController.PropertyChanged -=
                new PropertyChangedEventHandler(ProjectController_PropertyChanged);

            FlowController.ProjectController.CurrentFlowProject.PropertyChanged -=
                new PropertyChangedEventHandler(CurrentProject_PropertyChanged);

            FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentChanged -=
                new EventHandler<Lib.Helpers.EventArgs<Subject>>(SubjectList_CurrentChanged);

            FlowController.ProjectController.FlowMasterDataContext.FlowProjectList.CurrentChanged -=
                new EventHandler<Lib.Helpers.EventArgs<FlowProject>>(ProjectList_CurrentChanged);
        }

        private void ProjectController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentFlowProject")
            {

            }
        }

        private void CurrentProject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentFlowProject")
            {

            }
        }

        private void SubjectList_CurrentChanged(object sender, Lib.Helpers.EventArgs<Subject> e)
        {
            // IsChecked is nullable, so an indeterminate box counts as unchecked and the page is
            // not reloaded.
            if (chkAutoLoad.IsChecked == true)
            {
                InitWebviewAsync();
            }
        }

        private void ProjectList_CurrentChanged(object sender, Lib.Helpers.EventArgs<FlowProject> e)
        {
            // Removing before adding keeps sources that are still current from being subscribed
            // twice, and attaches the handlers to whichever project and subject list are current
            // now.
            UnInitiEventHandlers();

            InitiEventHandlers();
        }

        private void CurrentFlowProject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private async void InitWebviewAsync()
        {
            try
            {
                // A new environment is created on each call, with its user data kept in the Flow
                // temp directory.
                var env = await CoreWebView2Environment.CreateAsync(null, FlowContext.FlowTempDirPath);
                if (browser != null)
                {
                    // The browser core is set up only on the first pass; later passes only change
                    // Source.
                    if (!initied)
                    {
                        await browser.EnsureCoreWebView2Async(env);
                    }
                    string url = "https://portal.example";
                    // The combo box text picks the target. A name ending in Match opens the match
                    // site's project page, and any other name, including one ending in Go, opens
                    // the portal's project page.
                    string selectedItem = cmbApps.SelectionBoxItem.ToString();
                    if (selectedItem.EndsWith("Match"))
                    {
                        url = "https://match.example/projects/" + FlowController.ProjectController.CurrentFlowProject.SydevexProjectID;

                        if (FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem != null)
                        {
                            if (!string.IsNullOrEmpty(FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SydevexSubjectID))
                            {
                                // For example, project ID 42 and subject ID abc give a path ending
                                // in /projects/42?selectedSubjectId=abc; with an empty subject ID
                                // the query is left off.
                                url = url + "?selectedSubjectId=" + FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SydevexSubjectID;
                            }
                        }
                    }
                    else if (selectedItem.EndsWith("Go"))
                    {
                        url = "https://portal.example/projects/" + FlowController.ProjectController.CurrentFlowProject.SydevexProjectID;

                        if (FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem != null)
                        {
                            if (!string.IsNullOrEmpty(FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SydevexSubjectID))
                            {
                                // On the portal, a subject with an ID replaces the project page
                                // entirely; for example, subject abc gives a path ending in
                                // /subjects/abc.
                                url = "https://portal.example/subjects/" + FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SydevexSubjectID;
                            }
                        }
                    } else
                    {
                        url = "https://portal.example/projects/" + FlowController.ProjectController.CurrentFlowProject.SydevexProjectID;

                        if (FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem != null)
                        {
                            if (!string.IsNullOrEmpty(FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SydevexSubjectID))
                            {
                                url = "https://portal.example/subjects/" + FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SydevexSubjectID;
                            }
                        }
                    }



                    browser.Source = new Uri(url);
                }
                // This is set even when browser is null, so a later visibility change will not
                // retry. An exception before this line leaves it false.
                initied = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Add in for exposing methods to the HTML DOM
        /// </summary>
        [ComVisible(true)]
        public class ScriptingHelper
        {
            public void ShowMessage(string message)
            {
                MessageBox.Show(message);
            }
        }

        private void browser_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Repeats the Loaded setup for when the browser becomes visible first. Here
            // DataContext is tried as a FlowController, and any other type leaves the controller
            // null, so subscription is skipped.
            if (browser.IsVisible)
            {
                if (FlowController == null)
                {
                    FlowController = this.DataContext as FlowController;
                }
                if (!loaded && FlowController != null)
                {
                    InitiEventHandlers();
                    loaded = true;
                }

                if (!initied)
                {
                    InitWebviewAsync();
                }
            }
        }

        private void chkAutoLoad_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void cmbApps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marks the routed SelectionChanged event as handled so it does not bubble to ancestor
            // elements, then reloads the page for the newly chosen app.
            e.Handled = true;
            InitWebviewAsync();
        }
    }
}
