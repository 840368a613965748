namespace Flow.Controls.View.RecordDisplay
{
	/// <summary>
	/// EditState
	/// This enumeration defines the state change in the record display controls.
	/// </summary>
	public enum EditState
	{
		///<summary> Unknown </summary>
		Unknown = 0,
		///<summary> ReadOnly </summary>
		ReadOnly = 1,
		///<summary> View </summary>
		View = 2,
		///<summary> Add </summary>
		Add = 3,
		///<summary> Edit </summary> 
		Edit = 4,
		///<summary> Save </summary>
		Save = 5,
		///<summary> Delete </summary>
		Delete = 6,
		///<summary> Cancel </summary>
		Cancel = 7

	}
}
