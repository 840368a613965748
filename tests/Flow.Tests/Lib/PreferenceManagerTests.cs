/*
 * Checks how PreferenceManager reads stored XML and activation config data. A section missing from
 * stored data keeps its defaults while the other sections are read back. Bytes that are not
 * preferences give null. DataSet tables and columns overwrite the preferences they name.
 */
using System.Data;
using System.Data.Linq;
using System.Text;
using System.Xml.Linq;
using Flow.Lib.Preferences;
using Xunit;

namespace Flow.Tests.Lib
{
    public class PreferenceManagerTests
    {
        public PreferenceManagerTests()
        {
            TestFolders.Use();
        }

        [Fact]
        public void StoredDataWithoutASectionKeepsItsDefaults()
        {
            var prefs = new PreferenceManager();
            prefs.Layout.GraphicsUnits = "Pixels";
            var xml = XDocument.Parse(Encoding.UTF8.GetString(prefs.GetSerializationData().ToArray()));
            // Dropping the Permissions element leaves a document without that section, so
            // CanCreateNewProjects must come back as its default of true while the Layout value
            // survives.
            xml.Root.Element("Permissions").Remove();

            var read = PreferenceManager.GetPreferenceManager(new Binary(Encoding.UTF8.GetBytes(xml.ToString())));

            Assert.True(read.Permissions.CanCreateNewProjects);
            Assert.Equal("Pixels", read.Layout.GraphicsUnits);
        }

        [Fact]
        public void UnreadableDataGivesNoPreferences()
        {
            Assert.Null(PreferenceManager.GetPreferenceManager(new Binary(Encoding.UTF8.GetBytes("not preferences"))));
        }

        [Fact]
        public void ActivationConfigDataOverwritesThePreferencesItNames()
        {
            var config = new DataSet();
            var application = config.Tables.Add("Application");
            application.Columns.Add("SupportEmail");
            application.Columns.Add("IsFlowServer");
            // A column that names no preference is expected to be skipped without stopping the
            // other columns from loading.
            application.Columns.Add("NoSuchPreference");
            // IsFlowServer arrives as the string "true" and is expected to become the bool true.
            application.Rows.Add("help@lab.example", "true", "x");
            // A table name with a dot, such as "Upload.OnlineOrder", addresses a nested section,
            // and the typed int column value 40 is expected to land on its counter.
            var onlineOrder = config.Tables.Add("Upload.OnlineOrder");
            onlineOrder.Columns.Add("NordaTiaEventCounter", typeof(int));
            onlineOrder.Rows.Add(40);
            var prefs = new PreferenceManager();

            prefs.Load(config);

            Assert.Equal("help@lab.example", prefs.Application.SupportEmail);
            Assert.True(prefs.Application.IsFlowServer);
            Assert.Equal(40, prefs.Upload.OnlineOrder.NordaTiaEventCounter);
        }
    }
}
