using System.IO;
using System.Linq;
using Flow.Lib;
using Flow.Lib.Helpers;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Flow.Tests.Lib
{
    public class ArchiveAndConfigTests
    {
        public ArchiveAndConfigTests()
        {
            TestFolders.Use();
        }

        [Fact]
        public void ProjectArchiveListsItsDatabaseAndUnpacksWithItsFolders()
        {
            string project = TestFolders.NewFolder(), unpacked = TestFolders.NewFolder();
            string archive = Path.Combine(TestFolders.NewFolder(), "project.paf");
            string guid = System.Guid.NewGuid().ToString();
            Directory.CreateDirectory(Path.Combine(project, "Image"));
            File.WriteAllText(Path.Combine(project, guid + ".sdf"), "db");
            File.WriteAllText(Path.Combine(project, "Image", "1.jpg"), "image");

            ZipUtility.CreateArchive(archive, project, true);
            string[] entries = ZipUtility.GetArchiveFileList(archive);
            ZipUtility.ExtractArchive(archive, unpacked, FastZip.Overwrite.Always, null, null);

            Assert.Equal(guid, entries.First(e => e.EndsWith(".sdf")).GetFileNameRoot());
            Assert.Contains("Image/1.jpg", entries);
            Assert.Equal("image", File.ReadAllText(Path.Combine(unpacked, "Image", "1.jpg")));
        }

        public class SavedState
        {
            public int GridSize { get; set; } = 10;
        }

        [Fact]
        public void SettingsLoadAsDefaultsUntilSaved()
        {
            var repository = new ConfigRepository();
            File.Delete(Path.Combine(FlowContext.FlowConfigDirPath, "SavedState.xml"));

            Assert.Equal(10, repository.Load<SavedState>().GridSize);
            repository.Save(new SavedState { GridSize = 25 });
            Assert.Equal(25, repository.Load<SavedState>().GridSize);
        }
    }
}
