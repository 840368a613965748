// Stand-in for ComponentOne Reports: C1.C1Report.SectionCollection, the report's sections by type.
using System.Collections.Generic;

namespace C1.C1Report
{
	public class SectionCollection
	{
		private readonly Dictionary<SectionTypeEnum, Section> _sections = new Dictionary<SectionTypeEnum, Section>();

		internal SectionCollection()
		{
		}

		public Section this[SectionTypeEnum type]
		{
			get
			{
				Section section;
				if (!_sections.TryGetValue(type, out section))
				{
					section = new Section();
					_sections.Add(type, section);
				}
				return section;
			}
		}
	}
}
