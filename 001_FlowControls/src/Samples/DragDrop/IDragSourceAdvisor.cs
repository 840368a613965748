using System.Windows;

namespace Samples.DragDrop
{
    /// <summary>
    /// All drag source helpers must implement IDragSourceAdvisor interface.
    /// </summary>
    public interface IDragSourceAdvisor
    {
        /// <summary>
        /// Exposes the UI source element being dragged.
        /// Setting the value is only allowed if the value
        /// has not been set previously.
        /// </summary>
        UIElement SourceUI { get; set; }

        /// <summary>
        /// Specifies which effects the drag source elements supports.  DragSource's
        /// can support more than one drag operation at a time (MOVE | COPY).
        /// </summary>
        DragDropEffects SupportedEffects { get; }

        /// <summary>
        /// Retrieves the DataObject that is to be dragged from the drag source.  The
        /// drag and drop handler will initiate the drag using the specified data object.
        /// </summary>
        /// <param name="draggedElt">The element that is being dragged.</param>
        /// <returns>A data object representing the data to be dragged from
        /// the drag source.</returns>
        DataObject GetDataObject(UIElement draggedElt);

        /// <summary>
        /// Informs the drag source that the drag and drop operation has completed and
        /// is giving the drag source a chance to finish the operation and make any necessary
        /// cleanup or updates.
        /// </summary>
        /// <param name="draggedElt">The element being dragged.</param>
        /// <param name="finalEffects"> The final result of the drag and drop operation.</param>
        void FinishDrag(UIElement draggedElt, DragDropEffects finalEffects);

        /// <summary>
        /// Called during the query continue drag phase of a drag and drop operation.  Returning false,
        /// from the method will cause the drag to be canceled.
        /// </summary>
        /// <param name="dragElt">The element that is being dragged.</param>
        /// <returns>True if the drag should continue, False if the drag should be aborted</returns>
        /// <remarks>
        /// Note that aborting a drag is not the same as rejecting a drop.  Calling this method without an available
        /// drop target (such as a drag across a blank portion of the screen) is a typical usage scenario.
        /// </remarks>
        bool IsDraggable(UIElement dragElt);

        /// <summary>
        /// Exposes the top container that should be used when displaying drag and drop
        /// feedback.
        /// </summary>
        UIElement GetTopContainer();
    }
}
