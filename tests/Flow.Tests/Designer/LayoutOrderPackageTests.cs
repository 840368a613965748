/*
 * Checks that NordaTiaUtil.SubmitOrder packs a rendered image together with the project and order
 * XML into one zip in the export folder. The test makes its own temporary folder and writes a
 * three-byte render there. It submits the order, then opens the zip and checks the entry names and
 * the order XML, and at the end deletes the folder. The order XML must carry the returned id, the
 * customer element and the item that was passed in.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Flow.Lib.NordaTia;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Flow.Tests.Designer
{
    /// <summary>
    /// "Save Order" of a batch layout order writes the order package into the chosen folder.
    /// </summary>
    public class LayoutOrderPackageTests
    {
        [Fact]
        public void ASavedOrderHoldsProjectOrderWithCustomerAndTheRenderedLayouts()
        {
            // A GUID-named folder under the temp path keeps runs apart, and the render and the
            // export both sit inside it, so a single recursive Delete removes everything.
            var folder = Path.Combine(Path.GetTempPath(), "layoutorder-" + System.Guid.NewGuid().ToString("N"));
            var renders = Directory.CreateDirectory(Path.Combine(folder, "renders"));
            var render = Path.Combine(renders.FullName, "0123456789abcdef0123456789.jpg");
            File.WriteAllBytes(render, new byte[] { 1, 2, 3 });
            var export = Path.Combine(folder, "export");

            // Of the many positional arguments, only the export folder, "Spring/Fall" and "4711"
            // are tied to results below: the zip's name and the returned order id.
            var orderID = NordaTiaUtil.SubmitOrder(
                new List<ZipFileMapping> { new ZipFileMapping(new FileInfo(render)) },
                new XDocument(new XElement("project", new XElement("records"))),
                new XDocument(new XElement("Order", new XElement("item", new XAttribute("product", 12)))),
                new XElement("CustomerInfo", new XAttribute("custIDExternal", "C-7")),
                null, null, export, "Spring/Fall", "4711", null, null,
                new NetServ.Net.Json.JsonArray(), new List<KeyValuePair<ZipFileMapping, XElement>>(), null);

            Assert.Equal("4711", orderID);
            // The season and the id are joined by an underscore, and the slash in "Spring/Fall"
            // also becomes an underscore, so the zip lands directly in the export folder.
            var zipPath = Path.Combine(export, "Spring_Fall_4711.zip");
            using (var zip = new ZipFile(zipPath))
            {
                // Sorted by name, the zip holds exactly three entries: the render under its own
                // file name, order.xml and project.xml.
                Assert.Equal(new[] { "0123456789abcdef0123456789.jpg", "order.xml", "project.xml" },
                    zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n).ToArray());
                XDocument order;
                using (var stream = zip.GetInputStream(zip.GetEntry("order.xml")))
                    order = XDocument.Load(stream);
                // The saved order root gains an id attribute and a CustomerInfo child, and the
                // item from the given order document keeps its product value of 12.
                Assert.Equal("4711", (string)order.Root.Attribute("id"));
                Assert.Equal("C-7", (string)order.Root.Element("CustomerInfo").Attribute("custIDExternal"));
                Assert.Equal(12, (int)order.Root.Element("item").Attribute("product"));
            }
            Directory.Delete(folder, true);
        }
    }
}
