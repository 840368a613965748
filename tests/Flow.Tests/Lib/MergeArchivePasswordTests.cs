/*
 * Checks that extracting a password-protected archive works when the password argument holds
 * several entries joined by ",," and the archive was built with the first entry. A project folder
 * is zipped with FastZip and extracted by ZipUtility.ExtractArchive into a separate folder, and
 * then the extracted file's text is compared.
 */
using System.IO;
using Flow.Lib;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Flow.Tests.Lib
{
    public class MergeArchivePasswordTests
    {
        public MergeArchivePasswordTests()
        {
            // Use does nothing itself, but touching TestFolders runs its static constructor, which
            // points FlowContext's folders under the temporary root before any test code uses
            // them.
            TestFolders.Use();
        }

        [Fact]
        public void MergeUnpacksAnArchiveExportedWithTheFirstOfSeveralPasswords()
        {
            string project = TestFolders.NewFolder(), mergeTemp = TestFolders.NewFolder();
            string archive = Path.Combine(TestFolders.NewFolder(), "project.paf");
            File.WriteAllText(Path.Combine(project, "project.sdf"), "db");
            // ProjectExporter protects the archive with the first ",," entry of FlowEncryptPassword.
            new FastZip { Password = "first" }.CreateZip(archive, project, true, null);

            // MergeManager hands the whole preference over.
            ZipUtility.ExtractArchive(archive, mergeTemp, FastZip.Overwrite.Always, null, "first,,second");

            Assert.Equal("db", File.ReadAllText(Path.Combine(mergeTemp, "project.sdf")));
        }
    }
}
