namespace Flow.Lib.Preferences
{
    /// <summary>
    /// Where the lab's product catalog is downloaded from.
    /// </summary>
    public class CatalogRequestPreferences
    {
        public CatalogRequestPreferences()
        {
            NordaTiaBaseUrl = "";
            NordaTiaCatalogUrl = "";
        }

        public string NordaTiaBaseUrl { get; set; }
        public string NordaTiaCatalogUrl { get; set; }
        public string GetCatalogUsername { get; set; }
        public string GetCatalogPassword { get; set; }
    }
}
