/*
 * Captures a Layout as an XML string plus its Subject, DesignerDynamicFields and ImageTypes
 * references; each ToLayout call deserializes a new Layout and reattaches those same three
 * objects, so only the XML part is rebuilt.
 */
using System.Xml.Serialization;

using Flow.Designer.Model.Project;
using Flow.Lib;
using Flow.Lib.Persister;

namespace Flow.Designer.Model
{
	public class ThreadSafeLayout
	{
		public string LayoutXml { get; set; }
		public Subject Subject { get; set; }
		public DesignerDynamicFields DesignerDynamicFields { get; set; }
		public ImageTypes ImageTypes { get; set; }

		public ThreadSafeLayout(Layout l)
		{
			LayoutXml = ObjectSerializer.ToXmlString(l);
			Subject = l.Subject;
			DesignerDynamicFields = l.DesignerDynamicFields;
			ImageTypes = l.ImageTypes;
		}

		public Layout ToLayout()
		{
			var l = ObjectSerializer.FromXmlString<Layout>(LayoutXml);
			l.Subject = Subject;
			l.DesignerDynamicFields = DesignerDynamicFields;
			l.ImageTypes = ImageTypes;
			return l;
		}
	}
}
