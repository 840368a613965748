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
		Cancel = 7,

		// The panels that handle EditStateChanged name the same six states in their own words;
		// each name below is the state the record displays raise and read under it.
		///<summary> View, as named by the subject record </summary>
		MoveToSubject = View,
		///<summary> View, as named by the catalog editors </summary>
		Browse = View,
		///<summary> View, as named by the edit content panel </summary>
		Browsing = View,
		///<summary> View, as named by the project image options </summary>
		Viewing = View,
		///<summary> View, as named by the organization preferences </summary>
		Ready = View,
		///<summary> View, as named by the product package editor </summary>
		SelectingItems = View,
		///<summary> View, as named by the template image options </summary>
		NotEditable = View,
		///<summary> Add, as named by the subject record and catalog editors </summary>
		AddNew = Add,
		///<summary> Add, as named by the edit content panel </summary>
		Adding = Add,
		///<summary> Add, as named by the product package editor </summary>
		AddingItem = Add,
		///<summary> Add, as named by the project image options </summary>
		New = Add,
		///<summary> Add, as named by the organization preferences </summary>
		Create = Add,
		///<summary> Edit, as named by the subject record </summary>
		EditCurrent = Edit,
		///<summary> Edit, as named by the edit content panel and project image options </summary>
		Editing = Edit,
		///<summary> Edit, as named by the product package editor </summary>
		EditingItem = Edit,
		///<summary> Delete, as named by the subject record </summary>
		DeletePrompt = Delete,
		///<summary> Delete, as named by the image options </summary>
		ConfirmDelete = Delete,
		///<summary> Delete, as named by the edit content panel </summary>
		ConfirmingDelete = Delete,
		///<summary> Delete, as named by the product package editor </summary>
		DeletingItem = Delete,
		///<summary> Save, as named by the edit content panel and product package editor </summary>
		Saving = Save,
		///<summary> Save, as named by the project image options </summary>
		Confirm = Save,
		///<summary> Cancel, as named by the edit content panel and product package editor </summary>
		Cancelling = Cancel
	}
}
