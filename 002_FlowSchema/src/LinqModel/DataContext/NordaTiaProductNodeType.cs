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

        Hidden = 3
    }
}
