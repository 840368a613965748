/*
 * Prepares the green-screen edit panel. Initialize hooks the panel's DataContextChanged, sets the
 * shared DRAROTIXSettings background folder from the edit preferences, and passes the default
 * settings XML to the panel. ProjectController must be set before Initialize is called, because
 * the folder is read through it.
 */
using System.Windows;
using System.Windows.Controls;
using Flow.Controller.Project;
using Flow.Controller;
using Flow.Schema.LinqModel.DataContext;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel;
using Flow.View.Dialogs;
using JalriDex.Util;
using Flow.View.Edit;

namespace Flow.Controller.Edit
{
    public class GreenScreenEditController
    {
        public ProjectController ProjectController { get; set; }

        public void Initialize(GreenScreenEditPanel panel, string defaultXmlSettings)
        {
            panel.DataContextChanged += new DependencyPropertyChangedEventHandler(panel_DataContextChanged);
            DRAROTIXSettings.Instance.BackgroundFolder = ProjectController.FlowMasterDataContext.PreferenceManager.Edit.BackgroundsDirectory;
            panel.InitializeGreenScreenPanel(defaultXmlSettings);
        }

        void panel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }
    }
}
