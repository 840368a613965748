using System.Windows;

namespace Samples.DragDrop
{
    /// <summary>
    /// All drop target helpers must implement IDropTargetAdvisor interface.
    /// </summary>
    public interface IDropTargetAdvisor
    {
        /// <summary>
        /// Exposes the UI target the drop helper is monitoring.
        /// Setting the value is only allowed if the value
        /// has not been set previously.
        /// </summary>
        UIElement TargetUI { get; set; }

        /// <summary>
        /// Specifies if the adorner that is used to drag over visuals should be aligned with the position
        /// given by DragOver.
        /// </summary>
        bool ApplyMouseOffset { get; }

        /// <summary>
        /// Allows a implementer determine if a drag and drop operation should be allowed.
        /// This method is meant to execute quickly and emit immediate feedback to the
        /// user indicating if the drag and drop operation should be initiated.
        /// 
        /// The data object can be examined to determine its type and which aspects of
        /// the drag source's data, who initiated the operation, etc.
        /// </summary>
        /// <param name="obj">The data object being dragged.</param>
        /// <returns>True if the drag and drop operation should be allowed.  False
        /// if the drag and drop operation should be ignored.</returns>
        bool IsValidDataObject(IDataObject obj);

        /// <summary>
        /// Provides the drop target an opportunity to process the dropped data.  This
        /// method does not have a return value because it is entirely up to the drop
        /// target to determine how and if the drop should be handled based on the
        /// state.
        /// </summary>
        /// <param name="obj">The data object being dropped.</param>
        /// <param name="dropPoint">The location in client coordinates over the drop target.</param>
        void OnDropCompleted(IDataObject obj, Point dropPoint);

        /// <summary>
        /// Allows the target to provide visual feedback that they are able to receive drop
        /// operations based on the data contract defined by the drag source.  This method
        /// may return null in which case no visual feedback will be displayed for the drag.
        /// </summary>
        /// <param name="obj">The data object being dragged.</param>
        /// <returns>A visual to be displayed in the adorner.</returns>
        UIElement GetVisualFeedback(IDataObject obj);

        /// <summary>
        /// Exposes the top container that should be used when displaying drag and drop
        /// feedback.
        /// </summary>
        UIElement GetTopContainer();
    }
}
