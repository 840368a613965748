/*
 * Holds the designer's current SelectableLayout along with the subject, dynamic fields and image
 * types, and pushes each of those values down into SelectableLayout.Layout. Each setter raises its
 * own change notice before copying the value into the layout, so the layout must already exist;
 * the constructor creates one. Property changes of the selectable layout are re-raised here with a
 * "SelectableLayout." prefix. Suspending and resuming notifications is forwarded to the current
 * layout as well as handled by the base class.
 */
using Flow.Designer.Controller;
using Flow.Designer.Lib.Service;
using Flow.Designer.Model.Project;
using Flow.Designer.Model.Settings;
using System;
using System.ComponentModel;
using System.Windows;

namespace Flow.Designer.Model.Designer
{
    public class DesignerModel : SuspendableNotifyPropertyChanged
    {
        public GraphicsUnits GraphicsUnits { get; set; }

        /// <summary>
        ///  Raised when the layout needs to be rebound
        /// </summary>
        public event EventHandler LayoutRebindNeeded;
        /// <summary>
        /// Raises LayoutRebindNeeded with empty arguments, and does nothing when no handler is
        /// attached.
        /// </summary>
        public void OnLayoutRebindNeeded()
        {
            if (LayoutRebindNeeded != null) LayoutRebindNeeded(this, EventArgs.Empty);
        }

        protected SelectableLayout _selectableLayout;
        public SelectableLayout SelectableLayout
        {
            get
            {
                return _selectableLayout;
            }
            set
            {
                _selectableLayout = value;
                // Only the new layout is subscribed and the old one is not unsubscribed; this
                // setter then raises a "SelectableLayout" change itself.
                _selectableLayout.PropertyChanged += _selectableLayout_PropertyChanged;
                OnPropertyChanged("SelectableLayout");
            }
        }

        public override void ResumePropertyNotifying(string propname, bool throwEvent)
        {
            base.ResumePropertyNotifying(propname, throwEvent);
            // Forwarded to the Layout that is current at call time, so a suspend and its matching
            // resume should reach the same layout.
            this.SelectableLayout.Layout.ResumePropertyNotifying(propname, throwEvent);
        }

        public override void SuspendPropertyNotifying(string propname)
        {
            base.SuspendPropertyNotifying(propname);
            this.SelectableLayout.Layout.SuspendPropertyNotifying(propname);
        }

        protected Subject _subject;
        public Subject Subject
        {
            get
            {
                return _subject;
            }
            set
            {
                _subject = value;
                OnPropertyChanged("Subject");
                // The layout receives the subject only after the "Subject" notice, so handlers of
                // that notice still see the previous subject on the layout.
                this.SelectableLayout.Layout.Subject = value;
            }
        }

        protected DesignerDynamicFields _designerDynamicFields;
        public DesignerDynamicFields DesignerDynamicFields
        {
            get
            {
                return _designerDynamicFields;
            }
            set
            {
                _designerDynamicFields = value;
                OnPropertyChanged("DesignerDynamicFields");
                this.SelectableLayout.Layout.DesignerDynamicFields = value;
            }
        }

        protected ImageTypes _imageTypes;
        public ImageTypes ImageTypes
        {
            get
            {
                return _imageTypes;
            }
            set
            {
                _imageTypes = value;
                OnPropertyChanged("ImageTypes");
                this.SelectableLayout.Layout.ImageTypes = value;
            }
        }

        private void _selectableLayout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
                // For example, a "Layout" change on the selectable layout is re-raised here as
                // "SelectableLayout.Layout".
                OnPropertyChanged("SelectableLayout." + e.PropertyName);
        }            

        public DesignerModel()
        {
            // Creating the selectable layout here gives the setters and the suspend/resume
            // overrides a layout to forward to from the start.
            SelectableLayout = new SelectableLayout();
        }
    }
}
