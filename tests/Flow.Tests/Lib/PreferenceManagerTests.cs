using System.Data;
using System.Data.Linq;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Flow.Lib.Preferences;
using Flow.Schema.LinqModel.DataContext;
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
        public void RoundTripThroughTheStoredDataKeepsEverySection()
        {
            var prefs = new PreferenceManager();
            prefs.Application.ProjectsDirectory = @"D:\Flow Projects";
            prefs.Application.FlowEncryptPassword = "a,,b";
            prefs.Application.DefaultJpegCompression = 77;
            prefs.Application.IsFlowServer = true;
            prefs.Application.ImageTypeColors["Primary"] = "Green";
            prefs.Application.LTPhotographyCompleteDates.Add("guid-1", "1/2/2024");
            prefs.Application.OptionMappingList.Add(new OptionMapping("Yearbook", "Pose", "YB1"));
            var error = prefs.Application.UnsentErrors.NewRow();
            error["subject"] = "Flow Bug Notification - ID 7";
            prefs.Application.UnsentErrors.Rows.Add(error);
            prefs.Capture.MetaMatchSourceField = new ExifField("270", "ImageDescription", "A-12");
            prefs.Capture.WarnSecondScan = false;
            prefs.Edit.PremiumBackgroundPrice = "4.50";
            prefs.Layout.Designer.ImageDPI = 600;
            prefs.Permissions.CanDeleteImages = false;
            prefs.Upload.OnlineOrder.NordaTiaEventCounter = 12;
            prefs.Orders.CreditCardTypeCollection.Add(new CreditCardType("Visa"));

            var read = PreferenceManager.GetPreferenceManager(prefs.GetSerializationData());

            Assert.Equal(@"D:\Flow Projects", read.Application.ProjectsDirectory);
            Assert.Equal("a,,b", read.Application.FlowEncryptPassword);
            Assert.Equal(77, read.Application.DefaultJpegCompression);
            Assert.True(read.Application.IsFlowServer);
            Assert.Equal("Green", read.Application.ImageTypeColors["Primary"]);
            Assert.Equal("1/2/2024", read.Application.LTPhotographyCompleteDates["guid-1"]);
            Assert.Equal("YB1", read.Application.OptionMappingList.Single().PackageMap);
            Assert.Equal("Flow Bug Notification - ID 7", read.Application.UnsentErrors.Rows[0]["subject"]);
            Assert.Equal(new ExifField("270", null, null), read.Capture.MetaMatchSourceField);
            Assert.False(read.Capture.WarnOnSecondScan);
            Assert.Equal(4.50m, read.Edit.PremiumBackgroundPriceDecimal);
            Assert.Equal(600, read.Layout.Designer.ImageDPI);
            Assert.False(read.Permissions.CanDeleteImages);
            Assert.Equal(12, read.Upload.OnlineOrder.NordaTiaEventCounter);
            Assert.Equal("Visa", read.Orders.CreditCardTypeCollection.Single().CreditCardTypeDesc);
        }

        [Fact]
        public void StoredDataWithoutASectionKeepsItsDefaults()
        {
            var prefs = new PreferenceManager();
            prefs.Layout.GraphicsUnits = "Pixels";
            var xml = XDocument.Parse(Encoding.UTF8.GetString(prefs.GetSerializationData().ToArray()));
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
            application.Columns.Add("NoSuchPreference");
            application.Rows.Add("help@lab.example", "true", "x");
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
