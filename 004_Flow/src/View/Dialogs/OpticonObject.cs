/*
 * Holds a ticket code and image path and builds a display thumbnail for them. ThumbNail decodes
 * the file from disk on every read. It applies the orientation stored in property 274 to the
 * pixels, then copies them into a WPF BitmapSource.
 */
using Flow.Schema.LinqModel.DataContext;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace Flow.View.Dialogs
{
    public class OpticonObject
    {
        public string TicketCode { get; set; }

        public string FilePath { get; set; }

        public string BarcodeData { get; set; }

        public string SubjectName { get; set; }

        /// <summary>
        /// BarcodeData and SubjectName are left null by the constructor, and callers set them
        /// separately.
        /// </summary>
        public OpticonObject(string tCode, string fPath)
        {
            TicketCode = tCode;
            FilePath = fPath;
        }

        public string FileName
        {
            get
            {
                return Path.GetFileName(FilePath);
            }
        }

        public BitmapSource ThumbNail
        {
            get
            {
                System.Drawing.Bitmap uriSource = new System.Drawing.Bitmap(FilePath);
                // Property 274 is read only if the image has it. Values 2 to 8 select a rotate or
                // flip, and any other value leaves the pixels unchanged. For example, 6 turns a
                // portrait photo stored sideways by 90 degrees.
                if (Array.IndexOf<int>(uriSource.PropertyIdList, 274) > -1)
                {
                    int num = (int)uriSource.GetPropertyItem(274).Value[0];
                    switch (num)
                    {
                        case 2:
                            uriSource.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipX);
                            break;
                        case 3:
                            uriSource.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                            break;
                        case 4:
                            uriSource.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);
                            break;
                        case 5:
                            uriSource.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipX);
                            break;
                        case 6:
                            uriSource.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                            break;
                        case 7:
                            uriSource.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipX);
                            break;
                        case 8:
                            uriSource.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
                            break;
                    }
                    // The property is removed after the rotate or flip, so it no longer describes
                    // the image's new pixel layout.
                    uriSource.RemovePropertyItem(274);
                }
                // The bits are locked as 24-bit RGB whatever the file's own format, so the buffer
                // matches the Bgr24 layout given to BitmapSource.Create.
                var bmpdata = uriSource.LockBits(new System.Drawing.Rectangle(0, 0, uriSource.Width, uriSource.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                // The buffer size is stride times height. A row 1001 pixels wide needs 3003 bytes,
                // which is padded to a stride of 3004, so 1000 rows span 3,004,000 bytes.
                BitmapSource bitmapSource = BitmapSource.Create(bmpdata.Width, bmpdata.Height, uriSource.HorizontalResolution, uriSource.VerticalResolution, System.Windows.Media.PixelFormats.Bgr24, null, bmpdata.Scan0, bmpdata.Stride * bmpdata.Height, bmpdata.Stride);
                uriSource.UnlockBits(bmpdata);
                // The bitmap is unlocked and disposed only after BitmapSource.Create has read the
                // locked pixels.
                uriSource.Dispose();
                return bitmapSource;
            }
        }
    }
}
