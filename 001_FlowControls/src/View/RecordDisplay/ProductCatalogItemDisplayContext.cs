namespace Flow.Controls.View.RecordDisplay
{
	/// <summary>
	/// ProductCatalogItemDisplayContext
	/// CatalogAssignment - Product Catalog Item Display for Order Entry on the Catalog Assignment page.
	/// ProductAssignment - Product Catalog Item Display for Order Entry on the Product Assignment page.
	/// OrderEntry - Product Catalog Item Display for Order Entry on the Order Entry page.
	/// </summary>
	public enum ProductCatalogItemDisplayContext
	{
		///<summary> Catalog Assignment </summary>
		CatalogAssignment = 0,
		///<summary> Product Assignment </summary>
		ProductAssignment = 1,
		///<summary> Order Entry </summary>
		OrderEntry = 2
	}
}
