/*
 * Code-behind for the image properties panel, which edits the LayoutImage held by a
 * PropertiesPanelModel in the DataContext. Buttons open a file dialog or colour pickers and write
 * the chosen value back only when the dialog returns true. Radio buttons set the static, dynamic
 * or all-subjects mode flags. Text boxes copy their raw text straight into the image's string
 * properties on every change, and preset size buttons convert inch sizes into device-independent
 * units on the element.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Flow.Designer.Model;
using Flow.Designer.Model.Designer;
using Flow.Lib;
using Microsoft.Samples.CustomControls;
using Flow.Designer.Model.Project;

namespace Flow.Designer.View
{
    /// <summary>
    /// Interaction logic for ImagePropertiesPanel.xaml
    /// </summary>
    public partial class ImagePropertiesPanel : UserControl
    {
        /// <summary>
        /// Folder the image browser starts in; it stays null when the parameterless constructor is
        /// used.
        /// </summary>
        private string GraphicsDir;

        public ImagePropertiesPanel()
        {
            InitializeComponent();
        }
        /// <summary>
        /// GraphicsDir is stored before InitializeComponent, and the combo box is filled only after
        /// it, because the XAML creates cmbImageTypes.
        /// </summary>
        public ImagePropertiesPanel(ImageTypes ImageTypes, string GraphicsDir)
        {
            this.GraphicsDir = GraphicsDir;
            InitializeComponent();
            GetImageTypes(ImageTypes);
        }

        protected LayoutImage LayoutImage
        {
            get
            {
                // Returns null unless the DataContext is a PropertiesPanelModel; the cast below
                // assumes the model's item is a LayoutImage and throws InvalidCastException for
                // any other item type.
                if (DataContext == null || !(DataContext is PropertiesPanelModel))
                {
                    return null;
                }

                return (LayoutImage)((PropertiesPanelModel)DataContext).LayoutItem;
            }
        }

        /// <summary>
        /// Lists each key of ImageTypes.Fields in the combo box; a null ImageTypes leaves it empty.
        /// </summary>
        private void GetImageTypes(ImageTypes ImageTypes)
        {
            if (ImageTypes != null)
            {
                foreach (string iType in ImageTypes.Fields.Keys)
                {
                    cmbImageTypes.Items.Add(iType);
                }
            }
        }

        private void uxBrowseImage_Click(object sender, RoutedEventArgs e)
        {
            var fileDialog = new OpenFileDialog();
            fileDialog.InitialDirectory = FlowContext.InitDir(GraphicsDir);
            fileDialog.Title = "Select an image to add.";
            fileDialog.Filter = "Image Files (*.jpg, *.jpeg, *.png, *.gif, *.bmp)|*.jpg;*.gif;*.bmp;*.png;*.jpeg|All Files (*.*)|*.*";

            // ShowDialog returns a nullable bool, so cancel (false) and null both leave
            // ImageFilename unchanged.
            var result = fileDialog.ShowDialog();
            if (result != true)
                return;

            LayoutImage.ImageFilename = fileDialog.FileName;
        }

        private void uxStaticImage_Checked(object sender, RoutedEventArgs e)
        {
            LayoutImage.IsStaticImage = true;
        }

        private void uxDynamicImage_Checked(object sender, RoutedEventArgs e)
        {
            LayoutImage.IsDynamicImage = true;
        }

        private void uxSelectStrokeColor_Click(object sender, RoutedEventArgs e)
        {
            var colorPicker = new ColorPickerDialog();
            // The picker opens on the current stroke colour, and only a confirmed choice replaces
            // it.
            colorPicker.StartingColor = LayoutImage.StrokeColor;

            var result = colorPicker.ShowDialog();
            if (result != true)
                return;

            LayoutImage.StrokeColor = colorPicker.SelectedColor;
        }

        private void uxSelectDropShadowColor_Click(object sender, RoutedEventArgs e)
        {
            var colorPicker = new ColorPickerDialog();
            colorPicker.StartingColor = LayoutImage.DropShadow.Color;

            var result = colorPicker.ShowDialog();
            if (result != true)
                return;

            LayoutImage.DropShadow.Color = colorPicker.SelectedColor;
        }

        private void cmbImageTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Each preset button maps to a width by height in inches; a sender matching none of them
        /// changes nothing.
        /// </summary>
        private void uxImageSize_Click(object sender, RoutedEventArgs e)
        {
            if (sender == ux8x10)
            {
                SetLayoutElementSize(new Size(8, 10));
            }
            else if (sender == ux10x8)
            {
                SetLayoutElementSize(new Size(10, 8));
            }
            else if (sender == ux5x7)
            {
                SetLayoutElementSize(new Size(5, 7));
            }
            else if (sender == ux7x5)
            {
                SetLayoutElementSize(new Size(7, 5));
            }
            else if (sender == ux35x5)
            {
                SetLayoutElementSize(new Size(3.5, 5));
            }
            else if (sender == ux5x35)
            {
                SetLayoutElementSize(new Size(5, 3.5));
            }
            else if (sender == ux175x25)
            {
                SetLayoutElementSize(new Size(1.75, 2.5));
            }
            else if (sender == ux25x175)
            {
                SetLayoutElementSize(new Size(2.5, 1.75));
            }
        }

        /// <summary>
        /// Works on any AbstractLayoutElement, not only images, and does nothing when the
        /// DataContext or its item has another type.
        /// </summary>
        protected void SetLayoutElementSize(Size size)
        {
            if (!(DataContext is PropertiesPanelModel))
                return;

            var model = (PropertiesPanelModel)DataContext;

            if (!(model.LayoutItem is AbstractLayoutElement))
                return;

            var element = (AbstractLayoutElement)model.LayoutItem;

            // WPF units are 1/96 inch, so inches times 96 gives the size on the canvas: the 8x10
            // preset yields 768 by 960, and 3.5x5 yields 336 by 480.
            element.Width = size.Width * 96;
            element.Height = size.Height * 96;
        }

        private void uxAllSubjectImages_Checked(object sender, RoutedEventArgs e)
        {
            LayoutImage.IsAllSubjectImages = true;
        }

        private void txtImageColoumns_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is stored as typed, unparsed, on every keystroke.
            LayoutImage.AllSubjectImagesColumns = txtImageColoumns.Text;
        }

        private void txtMaxImagesToShow_TextChanged(object sender, TextChangedEventArgs e)
        {
            LayoutImage.MaxImagesToShow = txtMaxImagesToShow.Text;
        }

        private void txtMaxImagesLongSide_TextChanged(object sender, TextChangedEventArgs e)
        {
            LayoutImage.MaxImagesLongSide = txtMaxImagesLongSide.Text;
        }
        private void txtProofFontSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            LayoutImage.ProofFontSize = txtProofFontSize.Text;
        }
        private void txtImageNameFontSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            LayoutImage.ImageNameFontSize = txtImageNameFontSize.Text;
        }
    }
}
