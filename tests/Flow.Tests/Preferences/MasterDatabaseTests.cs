/*
 * Exercises the master database through FlowMasterDataContext on fresh copies made by
 * DbVersionManager.CopyNewInstallFlowMaster. Preferences written with SavePreferences are read
 * back by a new context on the same file, and RestorePreferences drops unsaved edits. Cleared
 * error reports stay cleared, and organizations keep a copied shipping address and can be deleted.
 * Users persist, with only photographers in PhotographerList. Each test changes and saves in one
 * context, disposes it, and opens another, so its assertions see only what reached the file. Every
 * test gets its own folder, so no database is shared.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using Flow.Lib.Preferences;
using Flow.Schema;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Lib;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.Preferences
{
    /// <summary>
    /// The master database as the start brings it up and the Preferences screen works on it:
    /// preference sections saved and read back, organizations and users kept as rows.
    /// </summary>
    [Collection("Schema")]
    public class MasterDatabaseTests
    {
        public MasterDatabaseTests()
        {
            WpfStandIns.Register();
        }

        /// <summary>
        /// A master database as the start makes it on a machine that has none: copied from the
        /// installed one, which is created when missing.
        /// </summary>
        private static string NewMaster()
        {
            string path = Path.Combine(TestFolders.NewFolder(), "FlowMaster.sdf");
            DbVersionManager.CopyNewInstallFlowMaster(path);
            return path;
        }

        private static FlowMasterDataContext Open(string path)
        {
            // Max Database Size is counted in megabytes by SQL Server Compact, so this raises the
            // file's limit to 1024 MB.
            return new FlowMasterDataContext(new SqlCeConnection("Data Source=" + path + ";Max Database Size=1024;"), false);
        }

        [Fact]
        public void SavedPreferencesAreWhatTheNextStartReads()
        {
            string path = NewMaster();
            using (var fmdc = Open(path))
            {
                // Values from several sections are set in one session, so the single
                // SavePreferences below has to write all of them.
                fmdc.PreferenceManager.Application.ProjectsDirectory = @"D:\Projects";
                fmdc.PreferenceManager.Capture.HotFolderDirectory = @"D:\Hot";
                fmdc.PreferenceManager.Edit.OverlaysDirectory = @"D:\Overlays";
                fmdc.PreferenceManager.Orders.CreditCardTypeCollection.Add(new CreditCardType("Visa"));
                fmdc.PreferenceManager.Upload.OnlineOrder.EcommerceAPIURL = "http://127.0.0.1:1/api";
                fmdc.PreferenceManager.Application.S3BucketName = "lab-bucket";
                fmdc.PreferenceManager.Permissions.CanDeleteImages = false;
                fmdc.PreferenceManager.Application.FlowStartupPassword = "secret";
                fmdc.PreferenceManager.Application.FlowEncryptPassword = "a,,b";
                fmdc.PreferenceManager.Application.DefaultJpegCompression = 77;
                fmdc.PreferenceManager.Application.IsFlowServer = true;
                fmdc.PreferenceManager.Application.ImageTypeColors["Primary"] = "Green";
                fmdc.PreferenceManager.Application.LTPhotographyCompleteDates.Add("guid-1", "1/2/2024");
                fmdc.PreferenceManager.Application.OptionMappingList.Add(new OptionMapping("Yearbook", "Pose", "YB1"));
                // Only the tag id is expected to survive the save: the read-back value equals an
                // ExifField of "270" with the other two parts null.
                fmdc.PreferenceManager.Capture.MetaMatchSourceField = new ExifField("270", "ImageDescription", "A-12");
                // Written as WarnSecondScan and read back as WarnOnSecondScan, so the test expects
                // both names to reach the same stored setting.
                fmdc.PreferenceManager.Capture.WarnSecondScan = false;
                // Stored as the string "4.50" and read back as the decimal 4.50 through
                // PremiumBackgroundPriceDecimal.
                fmdc.PreferenceManager.Edit.PremiumBackgroundPrice = "4.50";
                fmdc.PreferenceManager.Layout.Designer.ImageDPI = 600;
                fmdc.PreferenceManager.Upload.OnlineOrder.NordaTiaEventCounter = 12;
                fmdc.SavePreferences();
            }

            using (var fmdc = Open(path))
            {
                PreferenceManager read = fmdc.PreferenceManager;
                Assert.Equal(@"D:\Projects", read.Application.ProjectsDirectory);
                Assert.Equal(@"D:\Hot", read.Capture.HotFolderDirectory);
                Assert.Equal(@"D:\Overlays", read.Edit.OverlaysDirectory);
                Assert.Equal("Visa", read.Orders.CreditCardTypeCollection.Single().CreditCardTypeDesc);
                Assert.Equal("http://127.0.0.1:1/api", read.Upload.OnlineOrder.EcommerceAPIURL);
                Assert.Equal("lab-bucket", read.Application.S3BucketName);
                Assert.False(read.Permissions.CanDeleteImages);
                // Never set in the first session, so true here is the default, which the saved
                // data must not overwrite.
                Assert.True(read.Permissions.CanCreateNewProjects);
                Assert.Equal("secret", read.Application.FlowStartupPassword);
                // The ",," separator inside the password is expected to come back unchanged.
                Assert.Equal("a,,b", read.Application.FlowEncryptPassword);
                Assert.Equal(77, read.Application.DefaultJpegCompression);
                Assert.True(read.Application.IsFlowServer);
                Assert.Equal("Green", read.Application.ImageTypeColors["Primary"]);
                Assert.Equal("1/2/2024", read.Application.LTPhotographyCompleteDates["guid-1"]);
                Assert.Equal("YB1", read.Application.OptionMappingList.Single().PackageMap);
                Assert.Equal(new ExifField("270", null, null), read.Capture.MetaMatchSourceField);
                Assert.False(read.Capture.WarnOnSecondScan);
                Assert.Equal(4.50m, read.Edit.PremiumBackgroundPriceDecimal);
                Assert.Equal(600, read.Layout.Designer.ImageDPI);
                Assert.Equal(12, read.Upload.OnlineOrder.NordaTiaEventCounter);
            }
        }

        [Fact]
        public void CancellingAnEditRestoresTheSavedPreferences()
        {
            string path = NewMaster();
            using (var fmdc = Open(path))
            {
                fmdc.PreferenceManager.Orders.CreditCardTypeCollection.Add(new CreditCardType("Visa"));
                fmdc.SavePreferences();
                // Amex is added after the save, so RestorePreferences must return the collection
                // to just Visa.
                fmdc.PreferenceManager.Orders.CreditCardTypeCollection.Add(new CreditCardType("Amex"));

                fmdc.RestorePreferences();

                Assert.Equal(new[] { "Visa" }, fmdc.PreferenceManager.Orders.CreditCardTypeCollection.Select(c => c.CreditCardTypeDesc));
            }
        }

        [Fact]
        public void ClearedErrorReportsStayCleared()
        {
            string path = NewMaster();
            using (var fmdc = Open(path))
            {
                var row = fmdc.PreferenceManager.Application.UnsentErrors.NewRow();
                // UnsentErrors is a DataTable, and the row added here is saved with the
                // preferences and counted by the next context.
                row["subject"] = "Flow Bug Notification - ID ABCD2345";
                fmdc.PreferenceManager.Application.UnsentErrors.Rows.Add(row);
                fmdc.SavePreferences();
            }
            using (var fmdc = Open(path))
            {
                Assert.Equal(1, fmdc.PreferenceManager.Application.UnsentErrors.Rows.Count);
                Assert.Equal("Flow Bug Notification - ID ABCD2345", fmdc.PreferenceManager.Application.UnsentErrors.Rows[0]["subject"]);
                // The clear is followed by SavePreferences so that the empty table reaches the
                // file, which the third context checks.
                fmdc.PreferenceManager.Application.UnsentErrorsClear();
                fmdc.SavePreferences();
            }
            using (var fmdc = Open(path))
            {
                Assert.Equal(0, fmdc.PreferenceManager.Application.UnsentErrors.Rows.Count);
            }
        }

        [Fact]
        public void AnOrganizationIsSavedWithItsShippingAddressAndDeleted()
        {
            string path = NewMaster();
            using (var fmdc = Open(path))
            {
                // The new organization is built in NewItem between CreateNew and CommitNew, and
                // only SubmitChanges writes it to the file.
                fmdc.OrgList.CreateNew();
                Organization org = fmdc.OrgList.NewItem;
                org.OrganizationName = "Lakeside Studio";
                org.OrganizationTypeID = 4;
                org.OrganizationAddressLine1 = "1 Main St";
                org.OrganizationCity = "Springfield";
                // The state code is given padded with two spaces, which is why the read-back
                // shipping code is compared trimmed.
                org.OrganizationStateCode = "IL  ";
                org.OrganizationZipCode = "62701";
                // Copies the main address into the shipping fields, and the second context checks
                // those fields rather than the main ones.
                org.CopyMainAddressToShipping();
                org.OrganizationGuid = Guid.NewGuid();
                org.DateCreated = DateTime.Now;
                org.DateModified = DateTime.Now;
                fmdc.OrgList.CommitNew();
                fmdc.SubmitChanges();
            }

            using (var fmdc = Open(path))
            {
                // The test expects the organization saved with type id 4 to be found in
                // StudioList.
                Organization studio = fmdc.StudioList.Single(o => o.OrganizationName == "Lakeside Studio");
                Assert.Equal("1 Main St", studio.OrganizationShippingAddressLine1);
                Assert.Equal("Springfield", studio.OrganizationShippingCity);
                Assert.Equal("IL", studio.OrganizationShippingStateCode.Trim());

                // The entry removed is the one taken from OrgList by id, not the StudioList
                // object.
                fmdc.OrgList.Remove(fmdc.OrgList.Single(o => o.OrganizationID == studio.OrganizationID));
                fmdc.SubmitChanges();
                // The list is refreshed after the submit, before checking that the name is gone.
                fmdc.RefreshOrgList();
                Assert.DoesNotContain(fmdc.OrgList, o => o.OrganizationName == "Lakeside Studio");
            }
        }

        [Fact]
        public void UsersAreKeptAndPhotographersListedByLastName()
        {
            string path = NewMaster();
            using (var fmdc = Open(path))
            {
                // Each entry is last name, first name and photographer flag joined by colons, so
                // "Young:Ann:true" gives a photographer Ann Young.
                foreach (var name in new[] { "Young:Ann:true", "Adams:Bo:true", "Clerk:Cy:false" })
                {
                    var parts = name.Split(':');
                    fmdc.UserList.CreateNew();
                    User user = fmdc.UserList.NewItem;
                    user.UserLastName = parts[0];
                    user.UserFirstName = parts[1];
                    user.IsPhotographer = parts[2] == "true";
                    user.UserGuid = Guid.NewGuid();
                    fmdc.UserList.CommitNew();
                }
                fmdc.SubmitChanges();
            }

            using (var fmdc = Open(path))
            {
                Assert.Equal(3, fmdc.UserList.Count);
                // Only the two users with IsPhotographer true are listed, ordered by last name, so
                // Adams comes before Young even though Young was added first.
                Assert.Equal(new[] { "Adams", "Young" }, fmdc.PhotographerList.Select(u => u.UserLastName));
            }
        }
    }
}
