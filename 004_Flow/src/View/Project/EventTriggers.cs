namespace Flow.View.Project
{
	/// <summary>
	/// EventTriggerIDs of the project event triggers that the export checks ask for by name
	/// (rows "Check every subject is in a group" and "Check subjects with several images" of the
	/// master database's EventTrigger table, copied to each project).
	/// </summary>
	public static class EventTriggers
	{
		/// <summary>Export stops while a subject is in no group.</summary>
		public const int ExportTriggerOnMissingGroup = 12;

		/// <summary>Export stops while a subject has more than one image.</summary>
		public const int ExportTriggerOnMultipleImages = 14;
	}
}
