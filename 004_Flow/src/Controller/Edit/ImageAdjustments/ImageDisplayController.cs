/*
 * Holds the ImageDisplayPanel; ImageAdjustmentsController uses it for the navigation, apply and
 * clear buttons and passes it to ToolController.
 */
using Flow.View.Edit.ImageAdjustments;
using System.Windows;
using System.Windows.Controls;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Controller.Edit.ImageAdjustments
{
    public class ImageDisplayController
    {
        public ImageDisplayPanel ImageDisplayPanel { get; set; }

        public ImageDisplayController(ImageDisplayPanel pnl)
        {
            ImageDisplayPanel = pnl;
        }
    }
}
