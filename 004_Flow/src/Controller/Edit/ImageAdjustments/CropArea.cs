using System;
using System.Windows;

namespace Flow.Controller.Edit.ImageAdjustments
{
    /// <summary>
    /// The crop tool's arithmetic. A crop is kept on the image as fractions of the upright image
    /// (left, top, width, height, 0 to 1; all zero is no crop) and drawn as a rectangle on the
    /// image as shown.
    /// </summary>
    public static class CropArea
    {
        /// <summary>
        /// Width over height for a preset: "8x10" gives 0.8, "5x7" 5/7; "8x10 | 10x8" gives 0.8 for
        /// a portrait image and 1.25 for a landscape one. "None" or an unknown name gives 0.
        /// </summary>
        public static double PresetRatio(string preset, bool landscape)
        {
            switch (preset)
            {
                case "8x10 | 10x8":
                    return landscape ? 10.0 / 8.0 : 8.0 / 10.0;
                case "8x10":
                    return 8.0 / 10.0;
                case "5x7 | 7x5":
                    return landscape ? 7.0 / 5.0 : 5.0 / 7.0;
                case "5x7":
                    return 5.0 / 7.0;
                default:
                    return 0;
            }
        }

        public static bool HasCrop(double cropL, double cropT, double cropW, double cropH)
        {
            return cropW > 0 && cropH > 0;
        }

        /// <summary>
        /// The crop on an image shown at width x height; without a crop, the whole image. Example:
        /// 0.1, 0.2, 0.5, 0.5 on 400 x 300 gives x 40, y 60, w 200, h 150.
        /// </summary>
        public static Rect CropToCanvas(double cropL, double cropT, double cropW, double cropH, double width, double height)
        {
            if (!HasCrop(cropL, cropT, cropW, cropH))
            {
                return new Rect(0, 0, width, height);
            }
            double x = Math.Max(0, cropL) * width;
            double y = Math.Max(0, cropT) * height;
            double w = Math.Min(cropW * width, width - x);
            double h = Math.Min(cropH * height, height - y);
            return new Rect(x, y, Math.Max(0, w), Math.Max(0, h));
        }

        /// <summary>
        /// The fractions L, T, W, H of a rectangle drawn on an image shown at width x height.
        /// </summary>
        public static double[] CanvasToCrop(Rect rect, double width, double height)
        {
            return new double[] { rect.X / width, rect.Y / height, rect.Width / width, rect.Height / height };
        }

        /// <summary>
        /// The rectangle spanned from start towards the pointer, inside the image. With a ratio
        /// (width over height) the rectangle keeps it: the side that reaches further sets the size,
        /// then both are cut back to what fits between start and the image's edges.
        /// </summary>
        public static Rect DragRect(Point start, Point current, double ratio, Size bounds)
        {
            double cx = Math.Min(Math.Max(current.X, 0), bounds.Width);
            double cy = Math.Min(Math.Max(current.Y, 0), bounds.Height);
            double dx = cx - start.X;
            double dy = cy - start.Y;
            double w = Math.Abs(dx);
            double h = Math.Abs(dy);

            if (ratio > 0)
            {
                // Room from the start point to the edge the drag heads for.
                double roomX = dx < 0 ? start.X : bounds.Width - start.X;
                double roomY = dy < 0 ? start.Y : bounds.Height - start.Y;
                if (w / ratio > h)
                {
                    h = w / ratio;
                }
                else
                {
                    w = h * ratio;
                }
                if (w > roomX)
                {
                    w = roomX;
                    h = w / ratio;
                }
                if (h > roomY)
                {
                    h = roomY;
                    w = h * ratio;
                }
            }

            double x = dx < 0 ? start.X - w : start.X;
            double y = dy < 0 ? start.Y - h : start.Y;
            return new Rect(x, y, w, h);
        }

        /// <summary>
        /// The rectangle moved by (dx, dy) and held inside the image.
        /// </summary>
        public static Rect MoveRect(Rect rect, double dx, double dy, Size bounds)
        {
            double x = Math.Min(Math.Max(rect.X + dx, 0), Math.Max(0, bounds.Width - rect.Width));
            double y = Math.Min(Math.Max(rect.Y + dy, 0), Math.Max(0, bounds.Height - rect.Height));
            return new Rect(x, y, rect.Width, rect.Height);
        }
    }
}
