/*
 * Hosts the list of hot-folder images and turns user actions on it into events for its owner. The
 * assign, group-assign and delete handlers gather image file names into a Collection<string>. They
 * then raise HotfolderImageAssigned, HotfolderGroupImageAssigned or HotfolderImageDeleted.
 * Selection changes raise SelectedHotfolderImageChanged with the first newly selected image, or
 * with null. The panel moves no files itself; what happens to them is up to the subscribers.
 */
using Flow.Lib.Helpers;
using Flow.Model;
using Flow.Model.Capture;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Flow.Controls.View.ImageDisplay;
using System.Collections.ObjectModel;
using System.IO;


namespace Flow.View.Capture
{
    /// <summary>
    /// Interaction logic for HotfolderPanel.xaml
    /// </summary>
    public partial class HotFolderPanel : UserControl
    {
        /// <summary>
        /// Invokes AddImage on all selected Hotfolder images in the Hotfolder Images list.
        /// </summary>
        public event EventHandler ImageImport = (a, b) => { };

        /// <summary>
        /// Fires when the image selected in the HotfolderImages list
        /// has been updated.
        /// </summary>
        public event EventHandler<Flow.Lib.Helpers.EventArgs<Flow.Model.HotfolderImage>> SelectedHotfolderImageChanged = (a, b) => { };

        /// <summary>
        /// Called on submitting a new Subject Image (or selecting multiple Hotfolder Images
        /// and then submitting them)
        /// </summary>
        public event EventHandler<Flow.Lib.Helpers.EventArgs<Collection<string>>> HotfolderImageAssigned = (a, b) => { };
        /// <summary>
        /// Each event here starts with an empty handler, so it can be raised without a null check
        /// even when nothing subscribes. This one carries the names from the group-image action.
        /// </summary>
        public event EventHandler<Flow.Lib.Helpers.EventArgs<Collection<string>>> HotfolderGroupImageAssigned = (a, b) => { };

        /// <summary>
        /// Called on deleting the selected Hotfolder Image
        /// </summary>
        public event EventHandler<Flow.Lib.Helpers.EventArgs<Collection<string>>> HotfolderImageDeleted = (a, b) => { };

        /// <summary>
        /// Backing store for HotfolderImageList; SetDataContext fills the list box directly and
        /// does not read this property.
        /// </summary>
        protected static DependencyProperty HotfolderImageListProperty = DependencyProperty.Register("HotfolderImageList", typeof(HotfolderImages), typeof(HotFolderPanel));
        public HotfolderImages HotfolderImageList
        {
            get { return (HotfolderImages)this.GetValue(HotFolderPanel.HotfolderImageListProperty); }
            set { this.SetValue(HotFolderPanel.HotfolderImageListProperty, value); }
        }

        public HotFolderPanel()
        {
            
            this.InitializeComponent();
        }

        public void SetDataContext(HotfolderImages hotfolderImages)
        {
            this.HotfolderListbox.ItemsSource = hotfolderImages;
        }

        protected void OnSelectedHotfolderImageChanged(HotfolderImage image)
        {
            this.SelectedHotfolderImageChanged(this, new Lib.Helpers.EventArgs<HotfolderImage>(image));

        }

        /// <summary>
        /// The menu item's CommandParameter, when it is a string, is added as one more file name
        /// alongside the selected images.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            var v = item.CommandParameter as string;

            AssignImages(v);
        }

        /// <summary>
        /// Collects the file names of the selected images, calls Clear on each, and adds
        /// imageFileName if it is not already present. Example: with a.jpg and b.jpg selected,
        /// passing b.jpg yields [a.jpg, b.jpg] and passing c.jpg yields [a.jpg, b.jpg, c.jpg].
        /// ToList takes a snapshot of the selection before any item is cleared.
        /// </summary>
        internal void AssignImages(string imageFileName)
        {
            //Get file list of all images selected via listbox.
            Collection<string> col = new Collection<string>();
            foreach (var item in HotfolderListbox.GetSelectedItems<Flow.Model.HotfolderImage>().ToList())
            {
                col.Add(item.ImageFilename);
                item.Clear();
            }

            if (imageFileName != null && !col.Contains(imageFileName))
            {
                col.Add(imageFileName);
            }

            HotfolderImageAssigned(this, new Lib.Helpers.EventArgs<Collection<string>>(col));
        }

        /// <summary>
        /// Builds the same collection as AssignImages but raises it through
        /// HotfolderGroupImageAssigned.
        /// </summary>
        private void AssignGroupImages(string imageFileName)
        {
            //Get file list of all images selected via listbox.
            Collection<string> col = new Collection<string>();
            foreach (var item in HotfolderListbox.GetSelectedItems<Flow.Model.HotfolderImage>().ToList())
            {
                col.Add(item.ImageFilename);
                item.Clear();
            }

            if (imageFileName != null && !col.Contains(imageFileName))
            {
                col.Add(imageFileName);
            }

            HotfolderGroupImageAssigned(this, new Lib.Helpers.EventArgs<Collection<string>>(col));
        }

        /// <summary>
        /// Wraps one file name, or none when null, and raises HotfolderImageDeleted with it.
        /// </summary>
        private void DeleteImages(string imageFileName)
        {
            var col = new Collection<string>();
            if (imageFileName != null && !col.Contains(imageFileName))
            {
                col.Add(imageFileName);
            }

            HotfolderImageDeleted(this, new Lib.Helpers.EventArgs<Collection<string>>(col));

            var filename = col.FirstOrDefault();

            // File.Exists checks the disk after the handlers have run, so the event is raised at
            // most twice.
            if (filename != null && File.Exists(filename))
            {
                //Call again if the other one failed...
                HotfolderImageDeleted(this, new Lib.Helpers.EventArgs<Collection<string>>(col));
            }
        }

        internal void AssignAllImages()
        {
            // Selects everything first, so AssignImages with null sends every listed image.
            this.HotfolderListbox.SelectAllItems();
            this.AssignImages(null);
        }

        private void HotfolderListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is reported; a change that only removes items reports
            // null.
            if (e.AddedItems.Count > 0)
            {
                var image = e.AddedItems[0] as Flow.Model.HotfolderImage;
                this.OnSelectedHotfolderImageChanged(image);
            }
            else
            {
                this.OnSelectedHotfolderImageChanged(null);
            }
        }



        private void HotfolderListbox_ImageDoubleClick(object sender, EventArgs e)
        {
            this.AssignImages(null);
        }

        private void HotfolderListbox_GroupImageClick(object sender, EventArgs e)
        {
            this.AssignGroupImages(null);
        }
        /// <summary>
        /// The clicked button's DataContext is its row's image. If that image is not among the
        /// selected ones, only it is deleted; otherwise every selected image is deleted, with one
        /// event each. Any exception ends the handler without notice.
        /// </summary>
        private void HotfolderListbox_DeleteImageClick(object sender, EventArgs e)
        {
            try
            {
                Button button = (Button)sender;
                HotfolderImage image = button.DataContext as HotfolderImage;
                string imgFileName = image.ImageFilename;
                image.Dispose();

                if (!HotfolderListbox.GetSelectedItems<HotfolderImage>().Any(i => i.ImageFilename == imgFileName))
                {
                    DeleteImages(imgFileName);
                }
                else
                {
                    foreach (var item in HotfolderListbox.GetSelectedItems<Flow.Model.HotfolderImage>().ToList())
                    {
                        imgFileName = item.ImageFilename;
                        item.Dispose();
                        DeleteImages(imgFileName);
                    }
                }
                // The image passed as the button's CommandParameter is then cleared and disposed.
                var button1 = (Button)sender;
                HotfolderImage image1 = button1.CommandParameter as HotfolderImage;
                image1.Clear();
                image1.Dispose();
            }
            catch (Exception)
            {
            }
        }

        private void btnImageImporter_Click(object sender, RoutedEventArgs e)
        {
            // Raised with null event args.
            this.ImageImport(this, null);
        }
    }
}
