namespace Flow.Controls.View.RecordDisplay
{
	/// <summary>
	/// ImageOptionItemDisplayContext
	/// ImageAssignment - Image Option Item Display for Order Entry on the Image Assignment page.
	/// ProductAssignment - Image Option Item Display for Order Entry on the Product Assignment page.
	/// OrderEntry - Image Option Item Display for Order Entry on the Order Entry page.
	/// </summary>
	public enum ImageOptionItemDisplayContext
	{
		///<summary> Image Assignment </summary>
		ImageAssignment = 0,
		///<summary> Product Assignment </summary>
		ProductAssignment = 1,
		///<summary> Order Entry </summary>
		OrderEntry = 2
	}
}
