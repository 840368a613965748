using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Serialization;

namespace Flow.GreenScreen.Data
{
    /// <summary>
    /// An area painted with the brush or drawn with the polygon tool. A background area is made
    /// transparent, any other area is kept; Opacity (0 to 1) is how strongly. The outline is kept in
    /// fractions of the image width and height, so the area fits the preview and the full-size image
    /// alike.
    /// </summary>
    public class SelectionArea
    {
        public SelectionArea()
        {
            Opacity = 1.0;
        }

        [XmlAttribute]
        public bool IsBackground { get; set; }

        [XmlAttribute]
        public double Opacity { get; set; }

        /// <summary>
        /// "x,y x,y ..." for each closed figure, figures separated by '|'.
        /// </summary>
        public string Points { get; set; }

        /// <summary>
        /// The figures in pixels of an image of the given size.
        /// </summary>
        public List<System.Drawing.PointF[]> GetPolygons(int width, int height)
        {
            List<System.Drawing.PointF[]> polygons = new List<System.Drawing.PointF[]>();
            if (string.IsNullOrEmpty(Points))
                return polygons;
            foreach (string figure in Points.Split('|'))
            {
                System.Drawing.PointF[] polygon = figure.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Split(','))
                    .Select(xy => new System.Drawing.PointF(
                        (float)(double.Parse(xy[0], CultureInfo.InvariantCulture) * width),
                        (float)(double.Parse(xy[1], CultureInfo.InvariantCulture) * height)))
                    .ToArray();
                // A figure needs three corners to enclose anything.
                if (polygon.Length >= 3)
                    polygons.Add(polygon);
            }
            return polygons;
        }

        /// <summary>
        /// Builds the Points text from figures given in pixels of an image of the given size.
        /// </summary>
        public static string FormatPoints(IEnumerable<IEnumerable<Point>> figures, double width, double height)
        {
            StringBuilder sb = new StringBuilder();
            foreach (IEnumerable<Point> figure in figures)
            {
                if (sb.Length > 0)
                    sb.Append('|');
                sb.Append(string.Join(" ", figure.Select(p =>
                    (p.X / width).ToString("0.#####", CultureInfo.InvariantCulture) + "," +
                    (p.Y / height).ToString("0.#####", CultureInfo.InvariantCulture))));
            }
            return sb.ToString();
        }
    }
}
