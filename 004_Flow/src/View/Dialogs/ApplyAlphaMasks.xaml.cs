/*
 * Turns stored images into PNGs with transparent backgrounds. When the user continues, a list is
 * built of either all project images or the first image of the current subject. A BackgroundWorker
 * then handles each non-PNG file whose data ends in a length trailer: it splits the bytes into a
 * picture and a mask, uses the mask as the picture's alpha channel, and saves a PNG beside the
 * source. UI work (progress step, preview, swapping and refreshing the image) is marshalled to the
 * project's dispatcher. The CancelClicked flag is shared between the Cancel button and the worker
 * loop.
 */
using Flow.Controller.Project;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ApplyAlphaMasks.xaml
    /// </summary>
    public partial class ApplyAlphaMasks : Window
    {
        private bool CancelClicked = false;
        private ProjectController ProjectController { get; set; }

        public ApplyAlphaMasks(ProjectController pc)
        {
            ProjectController = pc;
            this.DataContext = ProjectController;
            logger.Info("Create Look Dialog");
            // A null LookLayouts list is replaced with an empty one so later code can use it
            // without a null check.
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.LookLayouts == null)
            {
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.LookLayouts = new List<string>();
            }
            // Every .lyt file under the layouts directory is collected and sorted before
            // InitializeComponent runs, while the controller is already the DataContext.
            ProjectController.AllLayouts = IOUtil.DirSearch(FlowContext.FlowLayoutsDirPath).Where(s => s.EndsWith(".lyt")).ToList();
            ProjectController.AllLayouts.Sort();
            InitializeComponent();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel button on login box");
            // The worker reads this flag before each image, so processing stops after the current
            // image, not in the middle of one.
            CancelClicked = true;
            DialogResult = false;
        }

        private void buttonContinue_Click(object sender, RoutedEventArgs e)
        {
            List<SubjectImage> AllImages = new List<SubjectImage>();

            if (rdoAll.IsChecked == true)
            {
                // The "all" option copies the project's whole image list. Otherwise only the
                // current subject's first image is used.
                AllImages.AddRange(ProjectController.CurrentFlowProject.ImageList.ToList());
            }
            else
            {
                AllImages.Add(ProjectController.CurrentFlowProject.SubjectList.CurrentItem.ImageList.FirstOrDefault());
            }

            int len = AllImages.Count;

            // The range runs from 0 to the number of images in steps of 1, with one Step per
            // image.
            NotificationProgressInfo prog = new NotificationProgressInfo("Creating png files", 0, len, 1, "Creating png from {0} of {1}");
            prog.Display();

            BackgroundWorker bw = new BackgroundWorker() { WorkerReportsProgress = true };
            bw.DoWork += (object o, DoWorkEventArgs args) => {
                foreach (SubjectImage si in AllImages)
                {
                    if (CancelClicked) return;
                    // DoWork runs off the UI thread, so the progress step and preview update go
                    // through the dispatcher. Invoke waits until they have run.
                    ProjectController.CurrentFlowProject.MainDispatcher.Invoke(new Action(() => {
                        prog.Step();
                        imgSample.Height = 150;
                        imgSample.Source = si.IntermediateImage;
                    }));
                    // Images that are already PNG are skipped. Only other formats are checked for
                    // an embedded mask.
                    if (!si.IsPng)
                    {
                        Byte[] AllBytes = File.ReadAllBytes(si.ImagePathFullRes);
                        // The last 25 characters should be 12345 followed by 20 digits giving the image length
                        string last25 = Encoding.UTF8.GetString(AllBytes);
                        // The whole file is decoded as text and only its last 25 characters are
                        // checked. A file with no "12345" marker there is left untouched.
                        if (last25.Substring(last25.Length - 25).StartsWith("12345"))
                        {
                            // Example: a trailer of "12345" followed by "00000000000000123456"
                            // gives ImageLength 123456. An all-zero length trims to an empty
                            // string, so int.Parse throws and the worker ends with an error.
                            int ImageLength = int.Parse(last25.Substring(last25.Length - 20).TrimStart(new char[] { '0' }));
                            // The first ImageLength bytes are the picture. Everything after them,
                            // including the 25-character trailer, goes into the mask stream.
                            Stream ImgStream = new MemoryStream(AllBytes.Take(ImageLength).ToArray());
                            Stream MaskStream = new MemoryStream(AllBytes.Skip(ImageLength).ToArray());

                            // Use the alpha mask to mask out the background

                            Bitmap ImgBitmap = new Bitmap(ImgStream);
                            Bitmap MaskBitmap = new Bitmap(MaskStream);
                            // The mask's red channel becomes the picture's alpha, so white mask
                            // pixels stay opaque and black ones become transparent.
                            Bitmap newImage = ApplyMask(ImgBitmap, MaskBitmap);

                            // The PNG keeps the source's folder and base name, only the extension
                            // changes.
                            string newImageName = Path.Combine(Path.GetDirectoryName(si.ImagePathFullRes), Path.GetFileNameWithoutExtension(si.ImagePathFullRes) + ".png");

                            newImage.Save(newImageName, ImageFormat.Png);
                            newImage.Dispose();
                            ImgBitmap.Dispose();
                            MaskBitmap.Dispose();
                            ImgStream.Dispose();
                            MaskStream.Dispose();

                            // The new PNG path is passed to the controller's JpgPngSwap and the
                            // image is refreshed, both on the UI thread.
                            ProjectController.CurrentFlowProject.MainDispatcher.Invoke(new Action(() =>
                            {
                                ProjectController.JpgPngSwap(newImageName, null);
                                si.RefreshImage();
                            }));
                        }
                    }
                }
            };
            // Any exception thrown in DoWork arrives here as args.Error, and the first one ends
            // the whole run.
            bw.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args) => {
                if (args.Error != null)
                {
                    logger.Error("Applying alpha masks failed: " + args.Error.ToString());
                    prog.Complete("Creating png files failed");
                    // Setting DialogResult throws if the window is no longer open as a dialog, for
                    // example after Cancel has already closed it, so the exception is swallowed.
                    try
                    {
                        DialogResult = false;
                    }
                    catch { }
                    return;
                }
                prog.Complete("Done Creating Looks");
                try
                {
                    DialogResult = true;
                }
                catch { }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// The mask is expected to match the picture's size, because the copy loop walks the mask's
        /// byte count and writes at the same offsets in the picture. The mask bitmap is disposed
        /// here. The picture bitmap comes back either as the same object or as a 32bpp copy that
        /// replaces it.
        /// </summary>
        private Bitmap ApplyMask(Bitmap bmpA, Bitmap bmpB)
        {
            try
            {
                Bitmap bmp1 = bmpA;
                Bitmap bmp2 = bmpB;

                DateTime now = DateTime.Now;

                // A picture that is not 32bpp ARGB is redrawn onto a new ARGB bitmap so every
                // pixel has an alpha byte at a fixed offset. The source bitmap is disposed.
                if (bmp1.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                {
                    Bitmap changeBitmap = new Bitmap(bmp1.Width, bmp1.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    using (Graphics g = Graphics.FromImage(changeBitmap))
                    {
                        g.DrawImage(bmp1, new System.Drawing.Rectangle(0, 0, changeBitmap.Width, changeBitmap.Height));
                    }
                    bmp1.Dispose();
                    bmp1 = changeBitmap;
                }

                if (bmp2.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                {
                    Bitmap changeBitmap = new Bitmap(bmp2.Width, bmp2.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    using (Graphics g = Graphics.FromImage(changeBitmap))
                    {
                        g.DrawImage(bmp2, new System.Drawing.Rectangle(0, 0, changeBitmap.Width, changeBitmap.Height));
                    }
                    bmp2.Dispose();
                    bmp2 = changeBitmap;
                }

                BitmapData bmpData = bmp1.LockBits(new System.Drawing.Rectangle(0, 0, bmp1.Width, bmp1.Height), ImageLockMode.ReadWrite, bmp1.PixelFormat);
                IntPtr ptr = bmpData.Scan0;
                BitmapData bmpData2 = bmp2.LockBits(new System.Drawing.Rectangle(0, 0, bmp2.Width, bmp2.Height), ImageLockMode.ReadWrite, bmp2.PixelFormat);
                IntPtr ptr2 = bmpData2.Scan0;

                // In 32bpp each row is exactly width × 4 bytes. For example, 100 × 50 pixels gives
                // a stride of 400 and 20,000 bytes.
                int numBytes1 = bmpData.Stride * bmp1.Height;
                byte[] bmpBytes1 = new byte[numBytes1];
                int numBytes2 = bmpData2.Stride * bmp2.Height;
                byte[] bmpBytes2 = new byte[numBytes2];

                logger.Info("about to Marahal.Copy a");
                System.Runtime.InteropServices.Marshal.Copy(ptr, bmpBytes1, 0, numBytes1);
                logger.Info("about to Marahal.Copy b");
                System.Runtime.InteropServices.Marshal.Copy(ptr2, bmpBytes2, 0, numBytes2);

                // In memory a 32bpp ARGB pixel is stored as B, G, R, A. Byte +3 is the picture's
                // alpha and byte +2 is the mask's red.
                for (int counter = 0; counter < numBytes2; counter = counter + 4)
                {
                    bmpBytes1[counter + 3] = bmpBytes2[counter + 2];
                }

                logger.Info("about to Marahal.Copy a modified");
                ptr = bmpData.Scan0;
                // The edited bytes are written back into the locked picture before UnlockBits,
                // which applies the new alpha values.
                System.Runtime.InteropServices.Marshal.Copy(bmpBytes1, 0, ptr, numBytes1);
                bmpBytes1 = null;

                bmp1.UnlockBits(bmpData);
                bmp2.UnlockBits(bmpData2);
                bmp2.Dispose();

                bmpA = bmp1;
                bmp1 = null;
                bmp2 = null;

                logger.Info("Dropout completed in " + (DateTime.Now - now).TotalMilliseconds.ToString());
            }
            catch (Exception e)
            {
                throw e;
            }
            return bmpA;
        }

        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
