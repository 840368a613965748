using System.Collections.Generic;
using System.Xml.Serialization;
using Flow.Designer.Lib.Service;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Flow.Controls.Model;
using Flow.Lib.Helpers;
using Flow.Designer.View.Controls;
using Flow.Lib;
using Flow.Lib.Persister;

namespace Flow.Designer.Model
{
	/// <summary>
	/// These includes let the serializer write and read every known child element type through the
	/// Object[] array below.
	/// </summary>
	[XmlInclude(typeof(LayoutImage))]
	[XmlInclude(typeof(LayoutGroup))]
	[XmlInclude(typeof(LayoutText))]
	[XmlInclude(typeof(LayoutQR))]
	public class LayoutGroup : AbstractLayoutElement
	{
		/// <summary>
		/// Children is serialized only through LayoutItemsArray, because the serializer is given an
		/// Object[] rather than an interface collection.
		/// </summary>
		[XmlIgnore]
		public ObservableCollection<ILayoutItem> Children { get; set; }

		public LayoutGroup()
			: this(new List<ILayoutItem>())
		{
		}

		public LayoutGroup(List<ILayoutItem> c)
		{
			Children = new ObservableCollection<ILayoutItem>(c);

			//Set parent of each item
			foreach (ILayoutItem i in this.Children) 
			{
				i.Parent = this;
			}
		}

		public Object[] LayoutItemsArray
		{
			get { return Children.ToArray(); }
			// Each element must implement ILayoutItem, or the cast throws. Like the constructor,
			// this setter assigns Parent on the new children.
			set
			{
				var newChildren = new ILayoutItem[value.Length];
				for (int i = 0; i < value.Length; i++)
					newChildren[i] = (ILayoutItem) value[i];

				// reset the children here
				Children = new ObservableCollection<ILayoutItem>(new List<ILayoutItem>(newChildren));

				//Set parent of each item
				foreach (ILayoutItem item in this.Children)
				{
					item.Parent = this;
				}
			}
		}

		public override string ToString()
		{
			if(!string.IsNullOrEmpty(ItemName))
			{
				return ItemName;
			}
			return "Node Group (" + Children.Count + " Nodes)";
		}
	}
}
