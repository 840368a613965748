// Stand-in for ComponentOne Reports: C1.C1Report.FieldCollection, the fields of a section.
using System.Collections.Generic;

namespace C1.C1Report
{
	public class FieldCollection
	{
		private readonly List<Field> _fields = new List<Field>();

		internal FieldCollection()
		{
		}

		public Field Add(string name, string text, double left, double top, double width, double height)
		{
			Field field = new Field(left, width, height);
			_fields.Add(field);
			return field;
		}
	}
}
