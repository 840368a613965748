// Stand-in for ComponentOne Reports: C1.C1Report.GroupCollection, the report's groups in order.
using System.Collections.Generic;

namespace C1.C1Report
{
	public class GroupCollection
	{
		private readonly List<Group> _groups = new List<Group>();

		internal GroupCollection()
		{
		}

		public int Count
		{
			get { return _groups.Count; }
		}

		public Group this[int index]
		{
			get { return _groups[index]; }
		}

		public Group Add(string name, string groupBy, SortEnum sort)
		{
			Group group = new Group();
			_groups.Add(group);
			return group;
		}
	}
}
