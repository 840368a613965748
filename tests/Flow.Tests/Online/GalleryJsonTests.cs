/*
 * Tests that the gallery JSON built from a project reflects both the project's subjects and the
 * files on disk, and that pricesheet XML survives being escaped into JSON text. The first test
 * builds a two-subject project, gives one subject a server id, and checks the gallery and subject
 * objects. The second test splices escaped XML into a hand-written body, parses it, and reloads
 * the XML.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Flow.Controller.OnlineOrdering;
using Flow.Controller.Project;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Schema;
using NetServ.Net.Json;
using Xunit;

namespace Flow.Tests.Online
{
    /// <summary>
    /// The online gallery sent to the gallery service, as built from a project and its subjects.
    /// </summary>
    [Collection("Schema")]
    public class GalleryJsonTests
    {
        public GalleryJsonTests()
        {
            WpfStandIns.Register();
        }

        [Fact]
        public void GalleryListsSubjectsWithCodesKnownServerIdsAndImagesOnDisk()
        {
            FlowProject project = SchemaBed.NewProject("Gallery Day");
            project.StudioID = project.OrganizationID;
            Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "100");
            Subject jones = SchemaBed.AddSubject(project, "Jones", "Ben", "200");
            // Only this first image gets a file on disk; the second assignment below has none, so
            // Smith's "images" array should list just this name.
            string onDisk = Path.GetFileName(smith.AssignImage("DSC_0001.JPG", "tester"));
            File.WriteAllText(Path.Combine(project.ImageDirPath, onDisk), "jpeg");
            smith.AssignImage("DSC_0002.JPG", "tester");
            ProjectGallery gallery = new ProjectGallery(project.FlowProjectGuid, "Gallery Day") { PricesheetID = "77", Keyword = "spring" };
            List<Subject> subjects = project.SubjectList.ToList();
            SubmitOnlineOrderDataNew builder = new SubmitOnlineOrderDataNew(project, SchemaBed.Master, gallery, subjects);
            // Only Smith's ticket code is paired with a server id; it is given as the text "901"
            // and is read back as the number 901.0.
            var known = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(smith.TicketCode, "901") };

            // With "0" as the gallery argument, the resulting object must carry no "id" key.
            JsonObject json = builder.GenerateGalleryJson("0", new JsonObject(), false, true, subjects, new JsonNumber(0), new JsonNumber(0), known, null);

            Assert.Equal("Gallery Day", json["title"].ToString());
            Assert.Equal("spring", json["keyword"].ToString());
            Assert.EndsWith("/pricesheet/77", json["priceSheet"].ToString());
            Assert.False(json.ContainsKey("id"));
            JsonObject[] sent = ((JsonArray)json["subjects"]).Cast<JsonObject>().ToArray();
            JsonObject smithJson = sent.Single(s => s["lastName"].ToString() == "Smith");
            JsonObject jonesJson = sent.Single(s => s["lastName"].ToString() == "Jones");
            Assert.Equal(smith.TicketCode, smithJson["code"].ToString());
            Assert.Equal(901.0, ((JsonNumber)smithJson["id"]).Value);
            Assert.Equal(new[] { onDisk }, ((JsonArray)smithJson["images"]).Select(i => i.ToString()).ToArray());
            Assert.Equal(jones.TicketCode, jonesJson["code"].ToString());
            // Jones is missing from the known list, so his "id" is a JSON null rather than being
            // left out.
            Assert.IsType<JsonNull>(jonesJson["id"]);
            Assert.Empty((JsonArray)jonesJson["images"]);
        }

        [Fact]
        public void PricesheetXmlSentAsJsonReadsBackWithItsQuotesAndBackslashes()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement program = (XmlElement)doc.AppendChild(doc.CreateElement("Program"));
            // Double quotes and a backslash are the characters that JSON strings must escape.
            program.AppendChild(doc.CreateElement("Description")).InnerText = "8\"x10\" prints \\ wallets";

            string body = "{ \"galleryguid\": \"g\", \"packageProgramXml\": \"" + new OnlineApiHelpers(null).EscapeForJson(doc.OuterXml) + "\" }";
            JsonObject json = new JsonParser(new StringReader(body), true).ParseObject();

            XmlDocument sent = new XmlDocument();
            // The parsed string must be the exact original XML, or LoadXml would throw or the
            // description would differ.
            sent.LoadXml(json["packageProgramXml"].ToString());
            Assert.Equal("8\"x10\" prints \\ wallets", sent.DocumentElement["Description"].InnerText);
        }
    }
}
