/*
 * Loads image files into frozen WPF BitmapImage objects, applying EXIF orientation, optional
 * free-angle rotation, cropping and decode-height scaling, and adjusts colour, brightness,
 * contrast and sharpness. The public LoadImage overloads wrap LoadImageInternal in RepeatTry, so a
 * failing read is retried after a pause instead of failing at once. Conversions between GDI+
 * Bitmap and WPF bitmaps always go through an encoded in-memory stream (PNG or JPEG). GetRotation
 * is the single place that turns EXIF orientation values into degrees, and the loader, Rotate and
 * GetExifOrientation all call it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Flow.Lib.Helpers;
using Path = System.IO.Path;
using Point = System.Drawing.Point;
using imb = System.Windows.Media.Imaging;

namespace Flow.Lib.ImageUtils
{
    /// <summary>
    /// Stateless apart from DefaultDisplayHeight; all members are static.
    /// </summary>
    public class ImageLoader
    {

        #region displayHeight

        /// <summary>
        /// Default DecodePixelHeight used by the overloads that take no thumbSize. It is a mutable
        /// static, so changing it affects every later call on every thread.
        /// </summary>
        protected static int DefaultDisplayHeight = 600;

        #endregion

        /// <summary>
        /// Reads the whole file into memory so the file is not kept open; the returned stream
        /// starts at position 0. Returns null instead of throwing when the path does not exist.
        /// </summary>
        public static MemoryStream ReadImageToStream(string path)
        {
            if (!File.Exists(path)) return null;
            byte[] bytes = File.ReadAllBytes(path);

            return new MemoryStream(bytes);
        }


        /// <summary>
        /// Loads at DefaultDisplayHeight and discards the rotation result.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage LoadImage(string imagePath)
        {
            return LoadImage(imagePath, DefaultDisplayHeight);
        }

        public static System.Windows.Media.Imaging.BitmapImage LoadImage(string imagePath, int thumbSize)
        {
            int r;
            return LoadImage(imagePath, thumbSize, out r);
        }

        public static System.Windows.Media.Imaging.BitmapImage LoadImage(string imagePath, out int rotation)
        {
            return LoadImage(imagePath, DefaultDisplayHeight, out rotation);
        }

        /// <summary>
        /// Retries up to 7 times with a 1000 ms pause, so a locked or half-written file can block
        /// the caller for about 7 seconds before null is returned. A missing file does not throw
        /// inside the lambda, so it counts as success and null is returned with rotation 0.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage LoadImage(string imagePath, int thumbSize, out int rotation)
        {
            int rot = 0;
            System.Windows.Media.Imaging.BitmapImage img = null;

            if (RepeatTry(() =>
            {
                // Zero crop and zero angle mean no crop and no free rotation in LoadImageInternal.
                img = LoadImageInternal(imagePath, thumbSize, out rot, 0, 0, 0, 0, 0);
            }, 7, 1000))
            {
                rotation = rot;
                return img;
            }
            rotation = 0;
            return null;
        }

        /// <summary>
        /// Same as the overload above but with cropping and free rotation, and a shorter retry
        /// budget of 3 tries 500 ms apart.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage LoadImage(string imagePath, int thumbSize, out int rotation, double CropL, double CropT, double CropW, double CropH, double RotationAngle)
        {
            int rot = 0;
            System.Windows.Media.Imaging.BitmapImage img = null;
            if (RepeatTry(() =>
            {
                img = LoadImageInternal(imagePath, thumbSize, out rot, CropL, CropT, CropW, CropH, RotationAngle);
            }, 3, 500))
            {
                rotation = rot;
                return img;
            }
            rotation = 0;
            return null;
        }

        /// <summary>
        /// Decodes through LoadImageSourceInternal and re-encodes to JPEG via SourceToImage. The
        /// EXIF rotation is only reported through the out parameter, not applied to the returned
        /// image.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage LoadImageInternal2(string imagePath, int thumbSize, out int rotation, double CropL, double CropT, double CropW, double CropH)
        {
            rotation = 0;

            if (!File.Exists(imagePath)) return null;
            BitmapSource bitmapSource = LoadImageSourceInternal(imagePath, thumbSize, out rotation);
            System.Windows.Media.Imaging.BitmapImage bi = SourceToImage(bitmapSource);

            // Freezing makes the image usable from threads other than the one that created it.
            bi.Freeze();
            return bi;
        }

        /// <summary>
        /// Copies the encoded bytes into a second MemoryStream so the result does not depend on the
        /// using stream, which is disposed on return. The result is not frozen; callers do that.
        /// </summary>
        private static BitmapImage SourceToImage(System.Windows.Media.Imaging.BitmapSource bitmapSource)
        {
            JpegBitmapEncoder jpegBitmapEncoder = new JpegBitmapEncoder();
            

            using (var stream = new MemoryStream())
            {
                var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();                

                jpegBitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                jpegBitmapEncoder.Save(stream);

                bitmapImage.BeginInit();
                bitmapImage.StreamSource = new System.IO.MemoryStream(stream.ToArray());
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }

       

        /// <summary>
        /// Opens the file with OnLoad caching, so pixels and metadata are read before the stream is
        /// disposed. Only the sign of thumbSize matters: any positive value returns the embedded
        /// thumbnail when the file has one, otherwise the full frame.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapSource LoadImageSourceInternal(string imagePath, int thumbSize, out int rotation)
        {
            using (var stream = File.OpenRead(imagePath))
            {
                BitmapFrame bitmapFrame = BitmapFrame.Create(
                    stream,
                    System.Windows.Media.Imaging.BitmapCreateOptions.None,
                    BitmapCacheOption.OnLoad);

                rotation = GetRotation(bitmapFrame.Metadata as imb.BitmapMetadata, null);

                if (thumbSize > 0 && bitmapFrame.Thumbnail != null)
                {                    
                    return bitmapFrame.Thumbnail;
                }
                else
                {                    
                    return bitmapFrame;
                }
            }
        }

        /// <summary>
        /// Applies GraphicsMill sharpen, brightness and contrast first, then per-channel offsets on
        /// raw pixels. Returns the input unchanged when nothing is requested. fileExt only picks
        /// the intermediate encoder in BitmapImage2Bitmap.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage AdjustLevels(System.Windows.Media.Imaging.BitmapImage img, double red, double green, double blue, double density, double contrast, double sharpen, string fileExt)
        {
            // The sign is flipped before use, so density 20 becomes brightness -0.2 after the 0.01
            // scaling below.
            density *= -1;

            if (red + blue + green + density + contrast + sharpen == 0)
            {
                return img;
            }
            
            if (sharpen + density + contrast != 0)
            {                
                using (var aBmp = new Aurigma.GraphicsMill.Bitmap(BitmapImage2Bitmap(img, fileExt)))
                {
                    // Only positive sharpen values act; a negative value is included in the sums
                    // above but changes nothing here.
                    if (sharpen > 0)
                    {
                        aBmp.Transforms.Sharpen((int)sharpen);
                    }

                    if (density != 0)
                    {
                        aBmp.ColorAdjustment.Brightness((float)density * 0.01f);
                    }

                    if (contrast != 0)
                    {
                        aBmp.ColorAdjustment.Contrast((float)contrast * 0.01f);
                    }

                    img = ToBitmapImage((Bitmap)aBmp);
                    aBmp.Dispose();
                }
            }            

            if (red + blue + green != 0)
            {
                // Bgra32 fixes the byte order as blue, green, red, alpha, which the loop below
                // relies on.
                System.Windows.Media.PixelFormat pf = System.Windows.Media.PixelFormats.Bgra32;

                System.Windows.Media.Imaging.WriteableBitmap wb = new System.Windows.Media.Imaging.WriteableBitmap(
                    new System.Windows.Media.Imaging.FormatConvertedBitmap(img, pf, null, 0));

                int width = wb.PixelWidth;
                int height = wb.PixelHeight;
                int stride = wb.BackBufferStride;

                byte[] pixels = new byte[stride * height];
                wb.CopyPixels(pixels, stride, 0);

                // Steps 4 bytes per pixel and leaves the alpha byte at offset 3 untouched. Each
                // channel is clamped to 0..255, e.g. blue 240 with blue offset 30 gives 270,
                // stored as 255.
                for (int pixel = 0; pixel < pixels.Length; pixel += 4)
                {
                    double b = Math.Min(Math.Max(pixels[pixel] + blue, 0), 255);
                    double g = Math.Min(Math.Max(pixels[pixel + 1] + green, 0), 255);
                    double r = Math.Min(Math.Max(pixels[pixel + 2] + red, 0), 255);
                    if (r > 255) r = 255;
                    if (r < 0) r = 0;
                    if (g > 255) g = 255;
                    if (g < 0) g = 0;
                    if (b > 255) b = 255;
                    if (b < 0) b = 0;

                    pixels[pixel] = (byte)b;
                    pixels[pixel + 1] = (byte)g;
                    pixels[pixel + 2] = (byte)r;
                }

                wb.WritePixels(new System.Windows.Int32Rect(0, 0, width, height),
                    pixels, stride, 0);

                return ConvertWriteableBitmapToBitmapImage(wb);
            }
            return img;
        }

        /// <summary>
        /// Picks PNG when fileExt ends with lowercase png, otherwise JPEG. The outer Bitmap copies
        /// the inner one so the result stays valid after outStream is disposed, because a GDI+
        /// Bitmap built from a stream needs that stream for its lifetime.
        /// </summary>
        private static Bitmap BitmapImage2Bitmap(System.Windows.Media.Imaging.BitmapImage bitmapImage, string fileExt)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new JpegBitmapEncoder();
                if (fileExt.EndsWith("png")) enc = new PngBitmapEncoder();
                    
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);

                return new Bitmap(new Bitmap(outStream));
            }
        }

        /// <summary>
        /// Round-trips through PNG; OnLoad caching lets the memory stream be disposed right after
        /// EndInit, and Freeze allows cross-thread use.
        /// </summary>
        public static BitmapImage ToBitmapImage(Bitmap bitmap)
        {
            using (var memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                memory.Position = 0;
                
                var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }


        /// <summary>
        /// Convolves with the kernel from Matrix and blends it with the original pixel as out =
        /// norm*sum + inv*pixel, clamped to 0..255. Example for Gaussian3x3 with strength 10:
        /// strength becomes -1, inv 2 and norm -1/16; the kernel sums to 16, so out = 2*pixel -
        /// blurred. Returns a new Bitmap, or null when image is not a Bitmap.
        /// </summary>
        public static Bitmap Sharpen(Image image, whichMatrix welcheMatrix, double strength)
        {
            double numb = 0;

            switch(welcheMatrix)
            {
                case whichMatrix.Gaussian3x3:
                    strength = (strength * -1) / 10;
                    numb = 16;
                    break;
                case whichMatrix.Mean3x3:
                    strength = strength * -9 / 100;
                    numb = 10;
                    break;
                case whichMatrix.Gaussian5x5Type1:
                    strength = strength * 2.5/100;
                    numb = 12;
                    break;                
                default: break;
            }

            // The using disposes the caller's image when it is a Bitmap, so callers must not use
            // it after this call.
            using (Bitmap bitmap = image as Bitmap)
            {
                if (bitmap != null)
                {
                    //Bitmap Clone
                    Bitmap clone = bitmap.Clone() as Bitmap;

                    //Width
                    int Width = image.Width;
                    //Height
                    int Height = image.Height;

                    // Each case in the switch above pairs a scale factor numb with the kernel
                    // returned here.
                    double[,] matrix2 = Matrix(welcheMatrix);

                    //Matrix Width
                    int matrixSize = matrix2.GetLength(0);

                    // Inverse Strength
                    double inv = 1.0 - strength;
                    // Normalized Strength
                    double norm = strength / numb;

                    //KernelOffset
                    int kernelOffset = matrixSize / 2;

                    // Results are collected here and written back only after the whole pass, so
                    // every sum reads original, unsharpened neighbours.
                    Color[,] ResultArray = new Color[image.Width, image.Height];

                    if (clone != null)
                    {
                        // Locking as 24bpp gives 3 bytes per pixel in blue, green, red order,
                        // matching the offsets below.
                        BitmapData cloneData = clone.LockBits(
                            new Rectangle(0, 0, Width, Height),
                            ImageLockMode.ReadWrite,
                            PixelFormat.Format24bppRgb);

                        int bytes = cloneData.Stride * Height;
                        byte[] cloneBuffer = new byte[bytes];
                        Marshal.Copy(cloneData.Scan0, cloneBuffer, 0, bytes);
                        
                        int colorOffset;
                        int targetOffset;

                        // Pixels within kernelOffset of any edge are skipped and keep their
                        // original values.
                        for (int k = kernelOffset; k < Width - kernelOffset; k++)
                        {
                            for (int j = kernelOffset; j < Height - kernelOffset; j++)
                            {
                                double rt = 0;
                                double gt = 0;
                                double bt = 0;

                                for (int i = 0; i < matrixSize; i++)
                                {
                                    for (int l = 0; l < matrixSize; l++)
                                    {
                                        // Within these loop bounds the index already lies in
                                        // 0..Width-1, so adding Width and taking the remainder
                                        // leaves it unchanged.
                                        int xc = (k - kernelOffset + i + Width) % Width;
                                        colorOffset = (j - kernelOffset + l + Height) % Height * cloneData.Stride + 3 * xc;

                                        rt += cloneBuffer[colorOffset + 2] * matrix2[i, l];
                                        gt += cloneBuffer[colorOffset + 1] * matrix2[i, l];
                                        bt += cloneBuffer[colorOffset + 0] * matrix2[i, l];
                                    }
                                }

                                targetOffset = j * cloneData.Stride + 3 * k;
                                int red = Math.Min(Math.Max((int)((norm * rt) + (inv * cloneBuffer[targetOffset + 2])), 0), 255);
                                int green = Math.Min(Math.Max((int)((norm * gt) + (inv * cloneBuffer[targetOffset + 1])), 0), 255);
                                int blue = Math.Min(Math.Max((int)((norm * bt) + (inv * cloneBuffer[targetOffset + 0])), 0), 255);

                                ResultArray[k, j] = Color.FromArgb(red, green, blue);
                            }
                        }
                        for (int k = kernelOffset; k < Width - kernelOffset; k++)
                        {
                            for (int j = kernelOffset; j < Height - kernelOffset; j++)
                            {
                                targetOffset = j * cloneData.Stride + 3 * k;
                                cloneBuffer[targetOffset + 2] = ResultArray[k, j].R;
                                cloneBuffer[targetOffset + 1] = ResultArray[k, j].G;
                                cloneBuffer[targetOffset + 0] = ResultArray[k, j].B;
                            }
                        }

                        // The clone's locked buffer must be written back before UnlockBits for the
                        // changes to take effect.
                        Marshal.Copy(cloneBuffer, 0, cloneData.Scan0, bytes);
                        clone.UnlockBits(cloneData);
                    }

                    return clone;
                }
            }

            return null;
        }


        /// <summary>
        /// Returns null for any value not listed in the switch.
        /// </summary>
        private static double[,] Matrix(whichMatrix welcheMatrix)
        {
            double[,] matrix2 = null;

            switch(welcheMatrix)
            {
                case whichMatrix.Gaussian3x3:
                    matrix2 = new double[,] {
                        { 1, 2, 1 }, 
                        { 2, 4, 2 }, 
                        { 1, 2, 1 } };
                    break;
                case whichMatrix.Gaussian5x5Type1:
                    matrix2 = new double[,] {
                        { -1, -1, -1, -1, -1 }, 
                        { -1, 2, 2, 2, -1 }, 
                        { -1, 2, 16, 2, -1 }, 
                        { -1, 2, -1, 2, -1 },
                        { -1, -1, -1, -1, -1 }
                    };
                    break;
                case whichMatrix.Mean3x3:
                    matrix2 = new double[,] {
                        { 1, 1, 1 }, 
                        { 1, 1, 1 }, 
                        { 1, 1, 1 } 
                    };
                    break;
            }

            return matrix2;
        }

        /// <summary>
        /// PNG keeps the alpha channel. OnLoad caching reads the stream during EndInit, so
        /// disposing it when the using ends is fine.
        /// </summary>
        public static BitmapImage ConvertWriteableBitmapToBitmapImage(System.Windows.Media.Imaging.WriteableBitmap wbm)
        {            
            var ret = new BitmapImage();
            using (MemoryStream stream = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(wbm));
                encoder.Save(stream);                
                ret.BeginInit();
                ret.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                ret.StreamSource = stream;
                ret.EndInit();
                ret.Freeze();
            }
            return ret;
        }

        /// <summary>
        /// Decodes imagePath, or a rotated temporary copy when RotationAngle is non-zero, into a
        /// frozen BitmapImage. It applies the EXIF orientation and an optional crop given as
        /// fractions of the upright image. Returns null without throwing when the file is missing.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage LoadImageInternal(
                string imagePath, 
                int thumbSize, 
                out int rotation, 
                double CropL,
                double CropT,
                double CropW,
                double CropH,
                double RotationAngle) 
        {
            rotation = 0;
            if (!File.Exists(imagePath)) return null;

            var sourcePath = imagePath;

            if (RotationAngle != 0)
            {
                using (var src = new Bitmap(imagePath))
                using (var img = rotateImageAngel(src, (float)RotationAngle))
                {
                    // The rotated copy is written as a JPEG with a generated numeric name into the
                    // temp directory and then decoded instead of the original.
                    var outU = FlowContext.FlowTempDirPath + "/" + TicketGenerator.GenerateNumericTicketString(8).Trim() + ".jpg";
                    img.Save(outU);
                    sourcePath = outU;
                }
            }

            var bi = new System.Windows.Media.Imaging.BitmapImage();
            bi.BeginInit();
            // Limits the decoded height; the width follows from the aspect ratio.
            if (thumbSize > 0) bi.DecodePixelHeight = thumbSize;
            bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        
            var stream = File.OpenRead(sourcePath);
            bi.StreamSource = stream;
            // The EXIF orientation comes from the original file, not the rotated copy. Rotate sets
            // bi.Rotation, which must happen between BeginInit and EndInit.
            rotation = Rotate(imagePath, ref bi);

            // Crop values are fractions of width and height, so an all-zero crop means the full
            // image.
            if (CropL + CropT + CropW + CropH > 0)
            {
                // The bitmap is turned upright first so the crop fractions refer to the image as
                // displayed; getCropArea then maps the rectangle back into the file's own
                // orientation.
                Bitmap iSrc = new Bitmap(imagePath);
                if (rotation == 90) iSrc.RotateFlip(RotateFlipType.Rotate90FlipNone);
                if (rotation == 180) iSrc.RotateFlip(RotateFlipType.Rotate180FlipNone);
                if (rotation == 270) iSrc.RotateFlip(RotateFlipType.Rotate270FlipNone);
                var srcArea = getCropArea(iSrc, rotation, CropL, CropT, CropW, CropH);
                iSrc.Dispose();

                bi.SourceRect = srcArea;
            }

            bi.EndInit();
            bi.Freeze();

            // Closing is only possible here because OnLoad caching has read everything during
            // EndInit.
            stream.Close();
            stream.Dispose();

            return bi;
        }

        /// <summary>
        /// Draws the image rotated about its centre onto a square canvas whose side is the
        /// diagonal, e.g. 500 for a 300 by 400 image, and returns it as a PNG-backed BitmapImage.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapImage rotateImageAngelOLD(Bitmap b, float angle)
        {            
            var m = (int)Math.Sqrt(b.Width * b.Width + b.Height * b.Height);
            Bitmap returnBitmap = new Bitmap(m, m);

            Graphics g = System.Drawing.Graphics.FromImage(returnBitmap);
            g.TranslateTransform((float)b.Width / 2, (float)b.Height / 2);
            g.RotateTransform(angle);
            g.TranslateTransform(-(float)b.Width / 2, -(float)b.Height / 2);
            g.DrawImage(b, new System.Drawing.Point(0, 0));

            using (MemoryStream memory = new MemoryStream())
            {               
                returnBitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                memory.Position = 0;
                var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                returnBitmap.Dispose();
                return bitmapImage;
            }
        }
                
        /// <summary>
        /// Rotates by angle degrees clockwise with GDI+ by mapping the source onto a parallelogram
        /// inside the rotated bounding box. The result is then cut back to the original width and
        /// height around the centre, so the output keeps the input size.
        /// </summary>
        public static Bitmap rotateImageAngel(Bitmap image, float angle)
        {            
            if (image == null)
                throw new ArgumentNullException("image");

            double w, h;

            double x, y;

            double width = image.Width;
            double height = image.Height;

            // Angel from radians
            double rad = angle * System.Math.PI / 180;

            //correct the angle
            while (rad < 0) rad += 2 * System.Math.PI;

            // determine the unsigned width and height of the rotated rectangle
            if ((rad >= 0 && rad < (0.5 * System.Math.PI)) || (rad >= (1 * System.Math.PI) && rad < (1.5 * System.Math.PI)))
            {
                // w, h, x and y are the projections of the image edges; the bounding box is (w +
                // h) by (x + y).
                w = System.Math.Abs(System.Math.Cos(rad)) * width;
                y = System.Math.Abs(System.Math.Sin(rad)) * width;

                x = System.Math.Abs(System.Math.Cos(rad)) * height;
                h = System.Math.Abs(System.Math.Sin(rad)) * height;
            }
            else
            {
                // Example at 90 degrees: w = height, x = width and y, h are about 0, so the box is
                // height by width.
                w = System.Math.Abs(System.Math.Sin(rad)) * height;
                y = System.Math.Abs(System.Math.Cos(rad)) * height;

                x = System.Math.Abs(System.Math.Sin(rad)) * width;
                h = System.Math.Abs(System.Math.Cos(rad)) * width;
            }

            double W = w + h;
            double H = x + y;

            int finW = (int)System.Math.Ceiling(W);
            int finH = (int)System.Math.Ceiling(H);           

            Bitmap dest = new Bitmap(finW, finH);
            using (Graphics g = Graphics.FromImage(dest))
            {
                Point[] arrPoint;

                // The three points are the destinations of the source's upper-left, upper-right
                // and lower-left corners, one layout per quadrant. At 90 degrees they are (finW,
                // 0), (finW, finH) and (0, 0), a clockwise quarter turn.
                if (rad >= 0 && rad < (0.5 * System.Math.PI))
                {
                    arrPoint = new Point[] { new Point((int)h, 0), new Point(finW, (int)y), new Point(0, (int)x), };
                }
                else if (rad >= (0.5 * System.Math.PI) && rad < Math.PI)
                {
                    arrPoint = new Point[] { new Point(finW, (int)y), new Point((int)w, finH), new Point((int)h, 0), };
                }
                else if (rad >= (1 * System.Math.PI) && (rad < (1.5 * System.Math.PI)))
                {
                    arrPoint = new Point[] { new Point((int)w, finH), new Point(0, (int)x), new Point(finW, (int)y), };
                }
                else
                {
                    arrPoint = new Point[] { new Point(0, (int)x), new Point((int)h, 0), new Point((int)w, finH), };
                }

                g.DrawImage(image, arrPoint);
            }

            return (Bitmap)dest.Clone(new RectangleF((dest.Width - image.Width) / 2, (dest.Height - image.Height) / 2, image.Width, image.Height), PixelFormat.Undefined);
        }

        /// <summary>
        /// Runs the action until it returns without throwing, at most times attempts; every
        /// exception is swallowed. Sleeps after each failure, including the last, and returns false
        /// when all attempts fail.
        /// </summary>
        public static bool RepeatTry(Action a, int times, int sleep)
        {
            for (int i = 0; i < times; ++i)
            {
                try
                {
                    a();
                    return true;
                }
                catch (Exception)
                {
                    Thread.Sleep(sleep);
                }
            }
            return false;

        }

        private static Int32Rect getCropArea(Bitmap iSrc, int rotation, double CropL, double CropT, double CropW, double CropH)
        {
            return getCropArea(iSrc.Width, iSrc.Height, rotation, CropL, CropT, CropW, CropH);
        }

        /// <summary>
        /// Converts fractional crop values to pixels, clamping negatives to 0 and trimming width
        /// and height to the image edge. Example: width 1000, height 800, fractions 0.1, 0.2, 0.5,
        /// 0.5 give x 100, y 160, size 500 by 400; for rotation 90 the result is (160, 400, 400,
        /// 500), with axes and sizes swapped.
        /// </summary>
        private static Int32Rect getCropArea(double width, double height, int rotation, double CropL, double CropT, double CropW, double CropH)
        {
            if (CropL < 0) CropL = 0;
            if (CropT < 0) CropT = 0;
            if (CropW < 0) CropW = 0;
            if (CropH < 0) CropH = 0;
            var x1 = CropL * width;
            var y1 = CropT * height;

            var x2 = CropW * width;
            var y2 = CropH * height;


            var xd = (int)x1;
            var yd = (int)y1;

            var xw = (int)x2;
            var yh = (int)y2;

            if (xd + xw > width) xw = (int)width - xd;
            if (yd + yh > height) yh = (int)height - yd;
            
            if (rotation == 90)
            {
                // width and height are those of the upright image, so the x offset measured from
                // the left becomes a y offset counted from the far side.
                return new Int32Rect(yd, (int)width - xd - xw, yh, xw);
            }
            if (rotation == 270)
            {
                return new Int32Rect((int)height - yd - yh, xd, yh, xw);
            }
            // For 180 both x and y count from the far edges.
            if (rotation == 180)
            {
                return new Int32Rect((int)width - xd - xw, (int)height - yd - yh, xw, yh);
            }

            return new Int32Rect(xd, yd, xw, yh);


        }

        /// <summary>
        /// Scales to reducedSize pixels high, keeping the aspect ratio; e.g. an 800 by 600 image
        /// with reducedSize 200 gives a width of 266. Saves under the same file name in
        /// destinationDir and does nothing when the source is missing.
        /// </summary>
        public static void SaveReducedImage(string imageFilePath, string destinationDir, int reducedSize)
        {
            FileInfo img = new FileInfo(imageFilePath);
            if (!img.Exists) return;

            using (var image = System.Drawing.Image.FromFile(imageFilePath))
            {
                var ratio = (int)((new decimal(reducedSize) / image.Height) * image.Width);
                // GetThumbnailImage requires an abort callback; this one never aborts.
                var thumb = image.GetThumbnailImage(ratio, reducedSize, () => false, IntPtr.Zero);
                thumb.Save(Path.Combine(destinationDir, img.Name));
            }
        }


        /// <summary>
        /// Rotates the image 0, 90,180 or 270 degrees based on the info in the EXIF 'Orientation' property
        /// </summary>
        /// <param name="path">The image path</param>
        /// <param name="image">The image</param>
        private static int Rotate(string path, ref System.Windows.Media.Imaging.BitmapImage image)
        {
            // Opens a separate decoder by Uri just to read metadata; the BitmapImage being built
            // is only given its Rotation here.
            if (!File.Exists(path)) return 0;
            BitmapFrame decoder = BitmapFrame.Create(new Uri(path));
            var meta = ((imb.BitmapMetadata)decoder.Metadata);

            return GetRotation(meta, image);
        }

        /// <summary>
        /// Uses the C# remainder, so 450 maps to Rotate90 while -90 stays -90 and falls to Rotate0.
        /// </summary>
        private static Rotation ToRotation(int rotation)
        {
            switch (rotation % 360)
            {
                case 90: return Rotation.Rotate90;
                case 180: return Rotation.Rotate180;
                case 270: return Rotation.Rotate270;
                default: return Rotation.Rotate0;
            }
        }

        /// <summary>
        /// Selects the kernel in Matrix and the matching strength scaling in Sharpen.
        /// </summary>
        public enum whichMatrix
        {
            Gaussian3x3,
            Mean3x3,
            Gaussian5x5Type1
        }

        /// <summary>
        /// Maps EXIF orientation 6, 3 and 8 to 90, 180 and 270 degrees and sets the same rotation
        /// on image when one is given. Every other value, including the mirrored orientations, and
        /// missing metadata give 0.
        /// </summary>
        private static int GetRotation(System.Windows.Media.Imaging.BitmapMetadata meta, System.Windows.Media.Imaging.BitmapImage image)
        {
            var query = "System.Photo.Orientation";

            if (meta != null && meta.ContainsQuery(query))
            {
                
                var val = meta.GetQuery(query);

                if (val != null)
                {
                    switch ((UInt16)val)
                    {
                        case 6:
                            if (image != null) image.Rotation = imb.Rotation.Rotate90;
                            return 90;
                        case 3:
                            if (image != null) image.Rotation = imb.Rotation.Rotate180;
                            return 180;
                        case 8:
                            if (image != null) image.Rotation = imb.Rotation.Rotate270;
                            return 270;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns degrees from GetRotation (0, 90, 180 or 270), not the raw EXIF value, and 0 for
        /// a missing file.
        /// </summary>
        internal static int GetExifOrientation(string imagePath)
        {
            if (!File.Exists(imagePath)) return 0;
            using (var stream = File.OpenRead(imagePath))   // Read from disk
            {
                BitmapFrame bitmapFrame = BitmapFrame.Create(stream,
                    imb.BitmapCreateOptions.None, imb.BitmapCacheOption.OnLoad);
                var rotate = GetRotation(bitmapFrame.Metadata as imb.BitmapMetadata, null);
                stream.Close();
                stream.Dispose();
                return rotate;
            }
        }
    }
}
