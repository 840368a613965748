namespace Flow.Schema.LinqModel.DataContext
{
    /// <summary>
    /// How a product node is presented. The numbers are explicit, so keep them stable.
    /// </summary>
    public enum NordaTiaProductNodeType
    {
        None = 0,

        Image = 1,

        Text = 2,

        Hidden = 3,

        /// <summary>
        /// A node whose type the catalog did not name.
        /// </summary>
        Unknown = None,

        /// <summary>
        /// PUD catalogs: a node that stands for a whole product, and one for a component of it.
        /// </summary>
        Product = 4,

        COMPONENT = 5
    }
}
