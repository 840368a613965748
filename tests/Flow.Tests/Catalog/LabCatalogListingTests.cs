/*
 * Parses a two-entry catalog list with the JSON library and maps each object through
 * NordaTiaUtility.ReadJsonCatalogListing. The full first entry shows where id, name, lastModified,
 * resource and internalLabID land, and that a listing starts marked for import and not deleted.
 * The second entry has null lastModified and retiredOn and shows the fallback ModifyDate and the
 * deleted flag.
 */
using System.IO;
using System.Linq;
using Flow.Lib.Helpers.NordaTia;
using NetServ.Net.Json;
using Xunit;

namespace Flow.Tests.Catalog
{
    /// <summary>
    /// Reading the lab catalog list the catalog server sends as JSON.
    /// </summary>
    public class LabCatalogListingTests
    {
        [Fact]
        public void ListingsTakeTheServersFieldsAndDefaults()
        {
            const string text = "{\"catalogs\":[" +
                "{\"id\":12,\"name\":\"Spring Prints\",\"lastModified\":\"3/4/2024\",\"resource\":\"https://lab/catalog/12\",\"internalLabID\":\"SP\",\"type\":\"photo\"}," +
                "{\"id\":13,\"name\":\"Old\",\"lastModified\":null,\"retiredOn\":null}]}";
            // The parser is advanced to the first token before ParseObject reads the outer object.
            var parser = new JsonParser(new StringReader(text), true);
            parser.NextToken();
            var catalogs = (JsonArray)parser.ParseObject()["catalogs"];

            var listings = catalogs.Cast<JsonObject>().Select(NordaTiaUtility.ReadJsonCatalogListing).ToList();

            Assert.Equal(12, listings[0].PrimaryKey);
            Assert.Equal("Spring Prints", listings[0].Label);
            Assert.Equal("3/4/2024", listings[0].ModifyDate);
            Assert.Equal("https://lab/catalog/12", listings[0].ResourceURL);
            Assert.Equal("SP", listings[0].SKU);
            Assert.True(listings[0].IsMarkedForImport);
            Assert.False(listings[0].isDeleted);
            // A null lastModified falls back to a fixed date string.
            Assert.Equal("1/1/2000", listings[1].ModifyDate);
            Assert.True(listings[1].isDeleted);
        }
    }
}
