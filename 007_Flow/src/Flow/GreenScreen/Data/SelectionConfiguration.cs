using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace Flow.GreenScreen.Data
{
    /// <summary>
    /// The keying settings of one image, stored as XML in SubjectImage.GreenScreenSettings (and as
    /// a project's default): the key colour with its tolerance, how strongly the keyed background is
    /// removed, the alpha curve, edge softening and the painted keep/drop areas.
    /// </summary>
    public class SelectionConfiguration
    {
        public SelectionConfiguration()
        {
            // A studio chroma green.
            KeyRed = 0;
            KeyGreen = 177;
            KeyBlue = 64;
            Tolerance = 40;
            BackgroundStrength = 1.0;
            SoftenEdges = true;
            AlphaCurve = new List<Point>();
            Selections = new List<SelectionArea>();
        }

        public int KeyRed { get; set; }
        public int KeyGreen { get; set; }
        public int KeyBlue { get; set; }

        /// <summary>
        /// Colour distance (in the Cb/Cr plane, 0 to about 360) up to which a pixel counts as key
        /// colour and becomes fully transparent.
        /// </summary>
        public int Tolerance { get; set; }

        /// <summary>
        /// 0 to 1: how much of the keyed background is removed; 1 removes it all.
        /// </summary>
        public double BackgroundStrength { get; set; }

        /// <summary>
        /// Blurs the alpha channel along the edges (DefocusCommand), so the subject's outline does
        /// not look cut out.
        /// </summary>
        public bool SoftenEdges { get; set; }

        /// <summary>
        /// The inner control points of the Bezier curve (see AlphaCurve.CreateTable) that maps the
        /// keyed alpha to the final alpha; empty leaves the alpha as keyed.
        /// </summary>
        public List<Point> AlphaCurve { get; set; }

        public List<SelectionArea> Selections { get; set; }

        /// <summary>
        /// An empty string gives the default settings.
        /// </summary>
        public static SelectionConfiguration FromXmlStr(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return new SelectionConfiguration();
            using (StringReader reader = new StringReader(xml))
            {
                return (SelectionConfiguration)new XmlSerializer(typeof(SelectionConfiguration)).Deserialize(reader);
            }
        }

        public string ToXmlStr()
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(SelectionConfiguration)).Serialize(writer, this);
                return writer.ToString();
            }
        }
    }
}
