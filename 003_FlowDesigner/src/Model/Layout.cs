using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Flow.Designer.Lib.Service;
using Flow.Designer.Model.Project;
using Flow.Schema.LinqModel.DataContext;
using Subject = Flow.Designer.Model.Project.Subject;

namespace Flow.Designer.Model
{
    /// <summary>
    /// The layout document: a page of LayoutWidth by LayoutHeight inches holding the layout items,
    /// saved as a .lyt file through its XML form. Subject, dynamic fields, image types and the
    /// ordered image are the context it is drawn with; they are handed on to every item and are
    /// not saved.
    /// </summary>
    [XmlInclude(typeof(LayoutImage))]
    [XmlInclude(typeof(LayoutGroup))]
    [XmlInclude(typeof(LayoutText))]
    [XmlInclude(typeof(LayoutQR))]
    public class Layout : SuspendableNotifyPropertyChanged, ILayoutItem
    {
        /// <summary>
        /// Raised when a property of one of the items changes (the name keeps its spelling).
        /// </summary>
        public event EventHandler LayoutItemPropertyChaged;

        public Layout()
        {
            LayoutItems = new ObservableCollection<ILayoutItem>();
        }

        #region Page

        protected double _layoutWidth = 8;
        /// <summary>
        /// Page width in inches.
        /// </summary>
        public double LayoutWidth
        {
            get { return _layoutWidth; }
            set
            {
                _layoutWidth = value;
                OnPropertyChanged("LayoutWidth");
            }
        }

        protected double _layoutHeight = 10;
        /// <summary>
        /// Page height in inches.
        /// </summary>
        public double LayoutHeight
        {
            get { return _layoutHeight; }
            set
            {
                _layoutHeight = value;
                OnPropertyChanged("LayoutHeight");
            }
        }

        public void SetLayoutWidthHeight(double width, double height)
        {
            _layoutWidth = width;
            _layoutHeight = height;
            OnPropertyChanged("LayoutWidth");
            OnPropertyChanged("LayoutHeight");
        }

        protected Color _backgroundColor = Colors.White;
        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }

        protected int _catalogProductKey;
        /// <summary>
        /// The lab catalog product a batch order of this layout is placed for; below 1 there is
        /// none.
        /// </summary>
        public int CatalogProductKey
        {
            get { return _catalogProductKey; }
            set
            {
                _catalogProductKey = value;
                OnPropertyChanged("CatalogProductKey");
            }
        }

        protected string _itemName;
        public string ItemName
        {
            get { return _itemName; }
            set
            {
                _itemName = value;
                OnPropertyChanged("ItemName");
            }
        }

        /// <summary>
        /// The resolution the layout is drawn for; item positions stay in 96-per-inch units.
        /// </summary>
        [XmlIgnore]
        public int Dpi { get; set; } = 96;

        /// <summary>
        /// The page itself, in 96-per-inch units.
        /// </summary>
        [XmlIgnore]
        public Rect Location
        {
            get { return new Rect(0, 0, LayoutWidth * 96, LayoutHeight * 96); }
            set { SetLayoutWidthHeight(value.Width / 96, value.Height / 96); }
        }

        [XmlIgnore]
        public ILayoutItem Parent { get; set; }

        /// <summary>
        /// The layout an item belongs to; for the layout, itself.
        /// </summary>
        Layout ILayoutItem.Layout
        {
            get { return this; }
            set { }
        }

        #endregion

        #region Items

        protected ObservableCollection<ILayoutItem> _layoutItems;
        [XmlIgnore]
        public ObservableCollection<ILayoutItem> LayoutItems
        {
            get { return _layoutItems; }
            set
            {
                if (_layoutItems != null)
                {
                    _layoutItems.CollectionChanged -= LayoutItems_CollectionChanged;
                    foreach (var item in _layoutItems) Detach(item);
                }
                _layoutItems = value;
                foreach (var item in _layoutItems) Attach(item);
                _layoutItems.CollectionChanged += LayoutItems_CollectionChanged;
                OnPropertyChanged("LayoutItems");
            }
        }

        /// <summary>
        /// The items as the XML file holds them; each element must be one of the included item
        /// types.
        /// </summary>
        public object[] LayoutItemsArray
        {
            get { return LayoutItems.Cast<object>().ToArray(); }
            set { LayoutItems = new ObservableCollection<ILayoutItem>(value.Cast<ILayoutItem>()); }
        }

        void LayoutItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (ILayoutItem item in e.OldItems) Detach(item);
            if (e.NewItems != null)
                foreach (ILayoutItem item in e.NewItems) Attach(item);
            if (e.Action == NotifyCollectionChangedAction.Reset)
                foreach (var item in LayoutItems) Attach(item);
            OnPropertyChanged("LayoutItems");
        }

        protected void Attach(ILayoutItem item)
        {
            item.PropertyChanged -= LayoutItem_PropertyChanged;
            item.PropertyChanged += LayoutItem_PropertyChanged;
            SetContext(item);
        }

        protected void Detach(ILayoutItem item)
        {
            item.PropertyChanged -= LayoutItem_PropertyChanged;
        }

        /// <summary>
        /// Hands the layout's context to an item and, for a group, to everything inside it.
        /// </summary>
        protected void SetContext(ILayoutItem item)
        {
            // The ordered image goes first: a new subject makes an image item reload, and the
            // image control may then pick an ordered image of its own.
            var element = item as AbstractLayoutElement;
            if (element != null) element.OrderedSubjectImage = OrderedSubjectImage;
            item.Layout = this;
            item.Subject = Subject;
            item.DesignerDynamicFields = DesignerDynamicFields;
            item.ImageTypes = ImageTypes;
            var group = item as LayoutGroup;
            if (group != null)
                foreach (var child in group.Children) SetContext(child);
        }

        /// <summary>
        /// Runs the action on every item, the items inside groups included.
        /// </summary>
        protected void ForEachItem(Action<ILayoutItem> action)
        {
            if (LayoutItems == null) return;
            foreach (var item in AllItems(LayoutItems)) action(item);
        }

        void LayoutItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The context the layout hands down is not a change of the design.
            switch (e.PropertyName)
            {
                case "Subject":
                case "DesignerDynamicFields":
                case "ImageTypes":
                case "Dpi":
                    return;
            }
            if (IsNotifyingSuspended("LayoutItems")) return;
            if (LayoutItemPropertyChaged != null)
                LayoutItemPropertyChaged(sender, EventArgs.Empty);
        }

        #endregion

        #region Drawing context

        protected Subject _subject;
        [XmlIgnore]
        public Subject Subject
        {
            get { return _subject; }
            set
            {
                _subject = value;
                ForEachItem(i => i.Subject = value);
                OnPropertyChanged("Subject");
            }
        }

        protected DesignerDynamicFields _designerDynamicFields;
        [XmlIgnore]
        public DesignerDynamicFields DesignerDynamicFields
        {
            get { return _designerDynamicFields; }
            set
            {
                _designerDynamicFields = value;
                ForEachItem(i => i.DesignerDynamicFields = value);
                OnPropertyChanged("DesignerDynamicFields");
            }
        }

        protected ImageTypes _imageTypes;
        [XmlIgnore]
        public ImageTypes ImageTypes
        {
            get { return _imageTypes; }
            set
            {
                _imageTypes = value;
                ForEachItem(i => i.ImageTypes = value);
                OnPropertyChanged("ImageTypes");
            }
        }

        protected SubjectImage _orderedSubjectImage;
        /// <summary>
        /// The ordered image the layout is drawn for; image items that use ordered images take it
        /// before any image of the subject.
        /// </summary>
        [XmlIgnore]
        public SubjectImage OrderedSubjectImage
        {
            get { return _orderedSubjectImage; }
            set
            {
                _orderedSubjectImage = value;
                ForEachItem(i => { var element = i as AbstractLayoutElement; if (element != null) element.OrderedSubjectImage = value; });
                OnPropertyChanged("OrderedSubjectImage");
            }
        }

        /// <summary>
        /// The green screen background ordered for the layout, or null.
        /// </summary>
        [XmlIgnore]
        public string GreenScreenBackground { get; set; }

        /// <summary>
        /// Crop fractions (0..1) that replace the subject image's own crop; a negative value leaves
        /// the image's crop.
        /// </summary>
        [XmlIgnore]
        public double CropL { get; set; } = -1;
        [XmlIgnore]
        public double CropT { get; set; } = -1;
        [XmlIgnore]
        public double CropW { get; set; } = -1;
        [XmlIgnore]
        public double CropH { get; set; } = -1;

        #endregion

        #region Output file names

        /// <summary>
        /// The file name of the original subject image the layout shows (the first dynamic image),
        /// or "" when there is none. A layout without a subject takes the preview service's current
        /// subject when a service is given.
        /// </summary>
        public string GetOriginalFilename(ILayoutSubjectsPreviewService previewService)
        {
            if (Subject == null && previewService != null)
                Subject = previewService.GetCurrentSubject();

            var subjectImage = AllItems(LayoutItems).OfType<LayoutImage>()
                .Select(li => li.SubjectImage)
                .FirstOrDefault(si => si != null);
            if (subjectImage == null) return "";

            var name = string.IsNullOrEmpty(subjectImage.ImageOriginalFileName) ? subjectImage.ImageFileName : subjectImage.ImageOriginalFileName;
            return string.IsNullOrEmpty(name) ? "" : Path.GetFileName(name);
        }

        /// <summary>
        /// "Last Name First Name" of the subject, made safe for a file name, or "" without a
        /// subject or name. The subject comes from the layout, else from the preview service.
        /// </summary>
        public string GetSubjectNameForFileName(ILayoutSubjectsPreviewService previewService)
        {
            var subject = Subject ?? (previewService != null ? previewService.GetCurrentSubject() : null);
            if (subject == null || subject.Fields == null) return "";

            var parts = new[] { "Last Name", "First Name" }
                .Where(f => subject.Fields.ContainsKey(f) && !string.IsNullOrWhiteSpace(subject.Fields[f]))
                .Select(f => subject.Fields[f].Trim());
            var name = string.Join(" ", parts);

            var invalid = Path.GetInvalidFileNameChars();
            var safe = new StringBuilder();
            foreach (var c in name) safe.Append(invalid.Contains(c) ? '_' : c);
            return safe.ToString();
        }

        private static IEnumerable<ILayoutItem> AllItems(IEnumerable<ILayoutItem> items)
        {
            foreach (var item in items)
            {
                yield return item;
                var group = item as LayoutGroup;
                if (group != null)
                    foreach (var child in AllItems(group.Children)) yield return child;
            }
        }

        #endregion

        #region Copies

        /// <summary>
        /// A new layout object with the same page, context and item objects (the items are moved
        /// over to it, not copied).
        /// </summary>
        public ILayoutItem Copy()
        {
            var copy = new Layout
            {
                _layoutWidth = LayoutWidth,
                _layoutHeight = LayoutHeight,
                _backgroundColor = BackgroundColor,
                _catalogProductKey = CatalogProductKey,
                _itemName = ItemName,
            };
            CopyContextTo(copy);
            foreach (var item in LayoutItems) Detach(item);
            copy.LayoutItems = new ObservableCollection<ILayoutItem>(LayoutItems);
            return copy;
        }

        /// <summary>
        /// A deep copy through the layout's XML form, given the same drawing context.
        /// </summary>
        public object Clone()
        {
            var serializer = new XmlSerializer(typeof(Layout));
            Layout clone;
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, this);
                using (var reader = new StringReader(writer.ToString()))
                    clone = (Layout)serializer.Deserialize(reader);
            }
            CopyContextTo(clone);
            foreach (var item in clone.LayoutItems) clone.SetContext(item);
            return clone;
        }

        /// <summary>
        /// Gives another layout this layout's drawing context, without handing it to its items.
        /// </summary>
        private void CopyContextTo(Layout other)
        {
            other.Dpi = Dpi;
            other._subject = Subject;
            other._designerDynamicFields = DesignerDynamicFields;
            other._imageTypes = ImageTypes;
            other._orderedSubjectImage = OrderedSubjectImage;
            other.GreenScreenBackground = GreenScreenBackground;
            other.CropL = CropL;
            other.CropT = CropT;
            other.CropW = CropW;
            other.CropH = CropH;
        }

        /// <summary>
        /// Draws the whole page as one canvas at the layout's resolution.
        /// </summary>
        public FrameworkElement[] CreateFrameworkElements(LayoutRenderQuality quality)
        {
            return new FrameworkElement[] { new LayoutCanvasAdapter().LayoutToCanvas(this, Dpi, quality) };
        }

        /// <summary>
        /// Moves every item of the layout and returns the layout itself.
        /// </summary>
        public ILayoutItem Translate(double dx, double dy)
        {
            foreach (var item in LayoutItems)
            {
                var location = item.Location;
                location.Offset(dx, dy);
                item.Location = location;
            }
            return this;
        }

        #endregion
    }
}
