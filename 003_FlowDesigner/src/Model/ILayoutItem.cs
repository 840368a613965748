using System.ComponentModel;
using System.Resources;
using System.Windows;
using Flow.Designer.Lib.Service;
using Flow.Designer.Model.Project;
using Flow.Designer.Model.Settings;

namespace Flow.Designer.Model
{
    /// <summary>
    /// Gives a typed copy next to the untyped ICloneable.Clone.
    /// </summary>
    public interface  ICopyable<T>
    {
        T Copy();
    }

    /// <summary>
    ///  Represents an item on the surface panel.  This can be a graphical object,
    ///  like an image or text, or a grouping-type construct that can contain 
    ///  multiple ILayoutItem's.
    /// </summary>
    public interface ILayoutItem : INotifyPropertyChanged, System.ICloneable, ICopyable<ILayoutItem>
    {
        /// <summary>
        /// Gets or sets the dpi for which the item is formatted.
        /// </summary>
        int Dpi { get; set; }
        
        /// <summary>
        /// Gets or sets the name of the item.
        /// </summary>
        /// <value>
        /// The item's name.
        /// </value>
        string ItemName { get; set; }

        /// <summary>
        /// Gets or sets the location and size of the item.
        /// </summary>
        Rect Location { get; set; }

        /// <summary>
        /// Points to the enclosing item, such as a group, when there is one.
        /// </summary>
        ILayoutItem Parent { get; set; }
        
        /// <summary>
        /// Builds the WPF elements that draw this item at the given render quality.
        /// </summary>
        FrameworkElement[] CreateFrameworkElements(LayoutRenderQuality quality);        	
		
		/// <summary>
		/// Returns an item moved by dx and dy; whether this is a new object or the same one depends
		/// on the implementation.
		/// </summary>
		ILayoutItem Translate(double dx, double dy);

        /// <summary>
        /// Subject, dynamic fields, image types and layout are the context the item draws with.
        /// </summary>
        Subject Subject { get; set; }

        DesignerDynamicFields DesignerDynamicFields { get; set; }

        ImageTypes ImageTypes { get; set; }

        Layout Layout { get; set; }        
    }
}
