/*
 * Binds a list of subject images to an image list panel. The constructor stores the panel and an
 * image display controller. Assigning ProjectImageList also makes that collection the panel list
 * box's ItemsSource.
 */
using System.Windows;
using Flow.Controls.View.ImageDisplay;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Edit.ImageAdjustments;
using Flow.Controller.Edit.ImageAdjustments;

namespace Flow.Lib
{
    public class ImageListController
    {
        #region private fields and properties
        /// <summary>
        /// Backing field for ProjectImageList. It is only ever set through that property's setter,
        /// so the field and the list box source stay the same object.
        /// </summary>
        FlowObservableCollection<SubjectImage> _projectImageList;

        ImageDisplayController CurrentImageController { get; set; }

        #endregion

        #region public fields and properties

        public ImageListPanel ImageListPanel { get; set; }

        public FlowObservableCollection<SubjectImage> ProjectImageList
        {
            get
            {
                return _projectImageList;
            }
            set
            {
                _projectImageList = value;
                // Dereferences ImageListPanel, so the panel must be assigned, as the constructor
                // does, before this setter runs.
                ImageListPanel.ImageListbox.ItemsSource = _projectImageList;
            }
        }

        #endregion

        #region constructors

        public ImageListController(ImageListPanel pnl, ImageDisplayController c)
        {
                ImageListPanel = pnl;
                CurrentImageController = c;
        }
        #endregion
    }
}
