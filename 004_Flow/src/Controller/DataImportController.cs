/*
 * Connects a data-import panel to the application's FlowController and sends progress
 * notifications to a FlowController obtained from StructureMap. DataImportController keeps the
 * panel and passes any controller it is given on to that panel.
 */
using Flow.View.Edit;
using System.Data.SqlClient;
using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;
using Flow.View;
using Flow.View.Dialogs;
using System.Windows.Controls;
using Microsoft.Win32;
using NLog;
using System.Windows;
using Flow.View.Capture;

namespace Flow.Controller
{
     public class DataImportController
    {
        private FlowController _flowController = null;
        private DataImportPanel DataImportPanel { get; set; }

        internal FlowController FlowController {
            get { return _flowController; }
            set { _flowController = value;
            this.DataImportPanel.FlowController = _flowController;
            }
        }
    
        public DataImportController()
        {
        }

        public void Main(DataImportPanel pnl, FlowController flowController) {
           
            
                // The panel is assigned first because the FlowController setter below writes to
                // DataImportPanel and would dereference null if the panel were not set yet.
                DataImportPanel = pnl;
                FlowController = flowController;
            


        }
    }

     public class FlowNotificationService : IShowsNotificationProgress {
         public void ShowNotification(NotificationProgressInfo info) {
             // Each call looks up the FlowController from the StructureMap container instead of
             // keeping a reference in a field.
             StructureMap.ObjectFactory.GetInstance<FlowController>().ShowNotification(info);
         }

         public void UpdateNotification(NotificationProgressInfo info) {
             StructureMap.ObjectFactory.GetInstance<FlowController>().UpdateNotification(info);
         }
     }

     
}
