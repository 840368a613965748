/*
 * Plain data holders with no behaviour: each class only exposes settable properties, and
 * CatalogSummary and CatalogContent each wrap a single object under the property named content.
 */
using System;
using System.Net.Http;

using Flow.Model.Sydevex;

using NLog;

namespace Flow.Controller.Catalog
{
    public class AuthenticateResults
    {
       public string access_token { get; set; }
       public string token_type { get; set; }
    }

    public class CatalogPublishResutls
    {
        public string ID { get; set; }
    }

    public class CatalogSummary
    {
        public Content content { get; set; }
    }

    public class Content
    {
        public String id { get; set; }
        /// <summary>
        /// Kept as raw text; no date parsing or validation happens here.
        /// </summary>
        public String LastModifiedDate { get; set; }
    }
    public class CatalogContent
    {
        public Flow.Model.Sydevex.Catalog.Catalog content { get; set; }

    }
}
