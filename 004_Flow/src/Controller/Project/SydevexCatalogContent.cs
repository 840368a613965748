/*
 * Holds a catalog model in one settable property.
 */
using System.Xml.Serialization;
using Flow.Lib.Helpers;
using NetServ.Net.Json;

namespace Flow.Controller.Project
{
    public class SydevexCatalogContent
    {
        public Flow.Model.Sydevex.Catalog.Catalog content { get; set; }
    }
}
