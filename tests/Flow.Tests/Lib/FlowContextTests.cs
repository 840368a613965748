using System.IO;
using Flow.Lib;
using Xunit;

namespace Flow.Tests.Lib
{
    public class FlowContextTests
    {
        public FlowContextTests()
        {
            TestFolders.Use();
        }

        [Fact]
        public void FoldersLieInTheirRootsAndAreMadeOnFirstUse()
        {
            string flowAppData = Path.Combine(TestFolders.Root, "AppData", "Flow");

            Assert.Equal(Path.Combine(flowAppData, "Temp"), FlowContext.FlowTempDirPath);
            Assert.True(Directory.Exists(FlowContext.FlowLayoutsDirPath));
            Assert.True(Directory.Exists(FlowContext.FlowReportsDirPath));
            Assert.Equal(Path.Combine(flowAppData, "Config", "FlowProjectTemplate.sdf"), FlowContext.FlowProjectTemplateFilePath);
            Assert.Equal(Path.Combine(TestFolders.Root, "CommonAppData", "Flow"), FlowContext.FlowCommonAppDataDirPath);
            Assert.Equal(Path.Combine(TestFolders.Root, "Install", "Database", "FlowMaster.sdf"), FlowContext.FlowMasterInstallFilePath);
            Assert.False(Directory.Exists(FlowContext.FlowDbInstallDirPath));
        }

        [Fact]
        public void TempSubfoldersStartEmptyAndClearingEmptiesTheTempFolder()
        {
            string sub = FlowContext.MakeTempSubDirectory("merge-test");
            File.WriteAllText(Path.Combine(sub, "old.sdf"), "");
            File.WriteAllText(Path.Combine(FlowContext.FlowTempDirPath, "loose.txt"), "");

            sub = FlowContext.MakeTempSubDirectory("merge-test");
            Assert.Empty(Directory.GetFileSystemEntries(sub));

            FlowContext.ClearTempDirectory();
            Assert.Empty(Directory.GetFileSystemEntries(FlowContext.FlowTempDirPath));
        }
    }
}
