namespace Flow.Controls.View.RecordDisplay
{
	/// <summary>
	/// CatalogOptionItemDisplayContext
	/// CatalogAssignment - Catalog Option Item Display for Order Entry on the Catalog Assignment page.
	/// ProductAssignment - Catalog Option Item Display for Order Entry on the Product Assignment page.
	/// OrderEntry - Catalog Option Item Display for Order Entry on the Order Entry page.
	/// </summary>
	public enum CatalogOptionItemDisplayContext
	{
		///<summary> Catalog Assignment </summary>
		CatalogAssignment = 0,
		///<summary> Product Assignment </summary>
		ProductAssignment = 1,
		///<summary> Order Entry </summary>
		OrderEntry = 2
	}
}
