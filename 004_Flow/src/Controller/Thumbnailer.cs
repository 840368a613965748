/*
 * Polls every project folder under the configured projects directory and makes a thumbnail for
 * each .jpg or .png in its Image folder that has no file of the same name in Image/thumbnails.
 * Begin resets the error count and starts the loop on a background worker, and keepRunning ends
 * it. Each thumbnail is made by copying the original into the thumbnails folder and resizing that
 * copy in place with ResizeImage, which rewrites it with the original's metadata items. A pass
 * that throws is counted, any pass that completes resets the count, and more than 30 failing
 * passes in a row stop the loop.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.IO;

using System.ComponentModel;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Threading;
using Flow.Lib.AsyncWorker;
using NLog;
using Flow.Lib;
using Flow.Lib.Helpers;
using System.Drawing;



using Flow.Schema;
using Flow.Schema.LinqModel.DataContext;
using Flow.Schema.LinqModel;
using Flow.Controller;


namespace Flow.Controller
{
    public class Thumbnailer : NotifyPropertyBase
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private FlowBackgroundWorker bWorker;

        /// <summary>
        /// Read once in the constructor, so a running loop does not see a later preference change.
        /// </summary>
        private string projectsDir { get; set; }
        /// <summary>
        /// Longest edge, in pixels, for thumbnails; read once at construction.
        /// </summary>
        private int ThumbSize { get; set; }

        /*used to kill the thread*/
        private Boolean keepRunning { get; set; }

        /*used to ensure can turn off the thumbnailer in case it is erroring for half of a day*/
        private int errorCount { get; set; }

        public Thumbnailer(FlowController flowController)
        {
            projectsDir = flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ProjectsDirectory;
            ThumbSize = flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ThumbSize;
        }

        private void UploadQueue_AddingNew(object sender, AddingNewEventArgs e)
        {
            SendPropertyChanged("ImagesToProcess");
        }

        public void Begin()
        {
            // Reset so that a restarted thumbnailer again allows 30 failing passes before it
            // stops.
            this.errorCount = 0;
            keepRunning = true;
            bWorker = new FlowBackgroundWorker();
            bWorker = FlowBackgroundWorkerManager.RunWorker(ThumbnailEngine, ThumbnailEngine_Stopped);
        }

        private void ThumbnailEngine_Stopped(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        private void ThumbnailEngine(object sender, DoWorkEventArgs e)
        {
            while (keepRunning == true)
            {
                // Each pass starts after a 5 second wait.
                System.Threading.Thread.Sleep(5000);

                try
                {
                    // get a list of all of the projects in the projects directory.
                    foreach (string dir in Directory.GetDirectories(projectsDir))
                    {
                        string ImageDir = Path.Combine(dir, "Image");
                        if (Directory.Exists(ImageDir))
                        {
                            // this sleep lets the image finish loading from the camera!  the camera gets locked as soon as the image is transferred.
                            // so if we create a thumbnail right away, it throws a lock error.
                            System.Threading.Thread.Sleep(2000);

                            string dirname = ImageDir;
                            string thumbnailsDir = Path.Combine(dirname, "thumbnails");

                            if (!Directory.Exists(thumbnailsDir))
                            {
                                Directory.CreateDirectory(thumbnailsDir);
                            }

                            int thumbCounter = 0;
                            DateTime startTime = DateTime.Now;                          

                            foreach (string file in Directory.GetFiles(dirname))
                            {
                                if (file.ToLower().EndsWith(".jpg") || file.ToLower().EndsWith(".png"))
                                {
                                    string tsFileName = file;
                                    string generatedThumbFileName = Path.Combine(thumbnailsDir, new FileInfo(file).Name);
                                    // A thumbnail is made only when no file of that name exists
                                    // yet. If ResizeImage returns false, the full-size copy
                                    // remains and, since the file now exists, it is not processed
                                    // again.
                                    if (!File.Exists(generatedThumbFileName))
                                    {
                                        thumbCounter++;

                                        // Timing starts at the first new thumbnail in this folder,
                                        // so the logged duration leaves out files checked before
                                        // it.
                                        if (thumbCounter == 1)
                                        {
                                            startTime = DateTime.Now;
                                            logger.Info("Found thumbnails to create in " + dirname);
                                        }

                                        File.Copy(tsFileName, generatedThumbFileName);

                                        // 60 is passed as the encoder quality; the return value is
                                        // not used.
                                        ResizeImage(new FileInfo(generatedThumbFileName), ThumbSize, 60);
                                    }
                                }
                            }

                            DateTime endTime = DateTime.Now;

                            if (thumbCounter > 0)
                            {
                                TimeSpan duration = endTime - startTime;
                                logger.Info("Processed " + thumbCounter.ToString() + " thumbnails in " + dirname + " (" + duration.TotalSeconds.ToString() + " seconds)");
                            }
                        }
                    }

                    /*no error in this loop - reset error count to 0*/
                    errorCount = 0;
                }
                catch (Exception ex)
                {
                    errorCount++;
                    logger.Error("ERROR - THUMBNAILER - " + ex.Message);

                    /*in case it fails 30 times stop running thumbnailer since this seems to be a programm issue, not a folder not found one*/
                    if(errorCount > 30)
                    {
                        keepRunning = false;
                        logger.Error("ERROR - THUMBNAILER - FAILED MORE THAN 30 TIMES AND IS NOW QUITING");
                    }

                    // Failing passes wait 10 more seconds, 15 in all with the wait at the top of
                    // the loop.
                    System.Threading.Thread.Sleep(10000);
                }

            }
        }
        /// <summary>
        /// Rewrites the file as a copy scaled so its longer edge equals maximumEdgeSize, keeping
        /// the aspect ratio. Returns false when scaling would enlarge the image or when any step
        /// throws.
        /// </summary>
        private bool ResizeImage(FileInfo file, int maximumEdgeSize, long quality)
        {
            FileStream filestream = null;
            Image image = null;
            Image resizedImage = null;
            Graphics graphics = null;
            try
            {
                int newWidth, newHeight;
                // Metadata items are pushed onto a stack and popped later, so they are applied to
                // the new image in reverse order.
                Stack<PropertyItem> PropertyItems = new Stack<PropertyItem>();

                filestream = file.OpenRead();
                image = Image.FromStream(filestream);

                // save all of the original metadata
                if (image.PropertyItems != null)
                {
                    foreach (PropertyItem propItem in image.PropertyItems)
                    {
                        PropertyItems.Push(propItem);
                    }
                }

                // Example with a 200 edge: 4000x3000 gives a ratio of 1.333, so newWidth is 200
                // and newHeight is 200/1.333 = 150. Portrait 3000x4000 gives 0.75, so newHeight is
                // 200 and newWidth is 150.
                double aspectratio = (double)image.Width / (double)image.Height;

                if (aspectratio < 1)
                {
                    newHeight = maximumEdgeSize;
                    newWidth = Convert.ToInt32(maximumEdgeSize * aspectratio);
                }
                else
                {
                    newWidth = maximumEdgeSize;
                    newHeight = Convert.ToInt32(maximumEdgeSize / aspectratio);
                }

                // An image already smaller than the target on either side is left unresized.
                if (newWidth > image.Width || newHeight > image.Height)
                {
                    return false;
                }

                resizedImage = new Bitmap(newWidth, newHeight);

                graphics = Graphics.FromImage(resizedImage);
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.DrawImage(image, 0, 0, newWidth, newHeight);

                // The read stream is closed after drawing and before the file is deleted, since
                // GDI+ may still need the stream while drawing.
                filestream.Close();
                filestream.Dispose();

                // Encoders are chosen by their position in the system list, not by MIME type.
                ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
                EncoderParameters encoderParameters;
                encoderParameters = new EncoderParameters(1);
                encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

                // The file is deleted before it is reopened, because OpenWrite does not truncate;
                // writing the smaller image into the old file would otherwise leave the old
                // trailing bytes.
                File.Delete(file.FullName);

                filestream = file.OpenWrite();

                // copy over any additional metadata from the original image
                while (PropertyItems.Count > 0)
                {
                    resizedImage.SetPropertyItem(PropertyItems.Pop());
                }

                if (file.Extension.ToLower() == ".png")
                {
                    resizedImage.Save(filestream, info[4], encoderParameters);
                }
                else
                {
                    resizedImage.Save(filestream, info[1], encoderParameters);
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // This cleanup runs on every path, including the early false return, and releases
                // the GDI+ objects and whichever stream is open.
                if (graphics != null)
                {
                    graphics.Dispose();
                }
                if (resizedImage != null)
                {
                    resizedImage.Dispose();
                }
                if (image != null)
                {
                    image.Dispose();
                }
                if (filestream != null)
                {
                    filestream.Close();
                }
            }
        }



    }
}
