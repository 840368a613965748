using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Flow.Designer.Lib.Service;
using Flow.Designer.Model.Project;
using Flow.Schema.LinqModel.DataContext;
using Subject = Flow.Designer.Model.Project.Subject;

namespace Flow.Designer.Model
{
    /// <summary>
    /// The common part of the items placed on a layout: box, rotation, name and the context
    /// (subject, dynamic fields, image types, layout) the item draws with. Position and size are
    /// in 96-per-inch units and are what the .lyt file keeps; the context is not saved.
    /// </summary>
    public class AbstractLayoutElement : SuspendableNotifyPropertyChanged, ILayoutItem
    {
        protected Rect _location = new Rect();
        [XmlIgnore]
        public Rect Location
        {
            get { return _location; }
            set
            {
                // The surface writes the location back on every layout pass, so an unchanged value
                // raises nothing.
                if (_location == value) return;
                _location = value;
                OnPropertyChanged("Location");
                OnPropertyChanged("X");
                OnPropertyChanged("Y");
                OnPropertyChanged("Width");
                OnPropertyChanged("Height");
            }
        }

        public double X
        {
            get { return _location.X; }
            set { Location = new Rect(value, _location.Y, _location.Width, _location.Height); }
        }

        public double Y
        {
            get { return _location.Y; }
            set { Location = new Rect(_location.X, value, _location.Width, _location.Height); }
        }

        public double Width
        {
            get { return _location.Width; }
            set { Location = new Rect(_location.X, _location.Y, value, _location.Height); }
        }

        public double Height
        {
            get { return _location.Height; }
            set { Location = new Rect(_location.X, _location.Y, _location.Width, value); }
        }

        protected double _rotateAngle;
        public double RotateAngle
        {
            get { return _rotateAngle; }
            set
            {
                _rotateAngle = value;
                OnPropertyChanged("RotateAngle");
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

        protected int _dpi = 96;
        /// <summary>
        /// The resolution the item is drawn for; it sets how finely images are decoded, not where
        /// the item is placed.
        /// </summary>
        [XmlIgnore]
        public int Dpi
        {
            get { return _dpi; }
            set
            {
                _dpi = value;
                OnPropertyChanged("Dpi");
            }
        }

        [XmlIgnore]
        public ILayoutItem Parent { get; set; }

        protected Subject _subject;
        [XmlIgnore]
        public Subject Subject
        {
            get { return _subject; }
            set
            {
                _subject = value;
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
                OnPropertyChanged("ImageTypes");
            }
        }

        [XmlIgnore]
        public Layout Layout { get; set; }

        /// <summary>
        /// The subject image picked from the subject's order for this item.
        /// </summary>
        [XmlIgnore]
        public SubjectImage OrderedSubjectImage { get; set; }

        /// <summary>
        /// [Field] placeholders resolve to the project and organization fields and to the subject's
        /// fields; a subject field wins over a project field of the same name.
        /// </summary>
        protected TextSubstitution TextSubstitution
        {
            get
            {
                var substitution = new TextSubstitution();
                if (DesignerDynamicFields != null && DesignerDynamicFields.Fields != null)
                    foreach (var field in DesignerDynamicFields.Fields)
                        substitution.Variables[field.Key] = field.Value;
                if (Subject != null && Subject.Fields != null)
                    foreach (var field in Subject.Fields)
                        substitution.Variables[field.Key] = field.Value;
                return substitution;
            }
        }

        /// <summary>
        /// An element on its own draws nothing; each kind of item builds its own controls.
        /// </summary>
        public virtual FrameworkElement[] CreateFrameworkElements(LayoutRenderQuality quality)
        {
            return new FrameworkElement[0];
        }

        /// <summary>
        /// Returns a moved copy; the item itself stays where it is.
        /// </summary>
        public virtual ILayoutItem Translate(double dx, double dy)
        {
            var copy = Copy();
            var location = copy.Location;
            location.Offset(dx, dy);
            copy.Location = location;
            return copy;
        }

        /// <summary>
        /// A deep copy through the item's XML form, so it holds no context until it is placed.
        /// </summary>
        public virtual ILayoutItem Copy()
        {
            var serializer = new XmlSerializer(GetType());
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, this);
                using (var reader = new StringReader(writer.ToString()))
                    return (ILayoutItem)serializer.Deserialize(reader);
            }
        }

        public object Clone()
        {
            return Copy();
        }
    }
}
