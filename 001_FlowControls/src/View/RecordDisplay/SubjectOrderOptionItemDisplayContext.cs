namespace Flow.Controls.View.RecordDisplay
{
	/// <summary>
	/// SubjectOrderOptionItemDisplayContext
	/// Indicates the page on which a Subject Order Option Item is displayed.
	/// </summary>
	public enum SubjectOrderOptionItemDisplayContext
	{
		///<summary> Image Assignment </summary>
		ImageAssignment = 0,
		///<summary> Product Assignment </summary>
		ProductAssignment = 1,
		///<summary> Order Entry </summary>
		OrderEntry = 2
	}
}
