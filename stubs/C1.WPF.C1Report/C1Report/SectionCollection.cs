// Stand-in for ComponentOne Reports: C1.C1Report.SectionCollection, the report's sections by type.
// A new report shows only its detail section; the others print once made Visible.
using System.Collections.Generic;

namespace C1.C1Report
{
	public class SectionCollection
	{
		private readonly Dictionary<SectionTypeEnum, Section> _sections = new Dictionary<SectionTypeEnum, Section>();

		internal SectionCollection()
		{
			foreach (SectionTypeEnum type in new[] { SectionTypeEnum.Detail, SectionTypeEnum.Header, SectionTypeEnum.Footer, SectionTypeEnum.PageHeader, SectionTypeEnum.PageFooter })
			{
				_sections.Add(type, new Section(type == SectionTypeEnum.Detail));
			}
		}

		public Section this[SectionTypeEnum type]
		{
			get { return _sections[type]; }
		}
	}
}
