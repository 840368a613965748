using System.Collections.Generic;
using System.IO;
using System.Linq;
using Flow.Lib.Helpers;
using Xunit;

namespace Flow.Tests.Lib
{
    public class IOUtilTests
    {
        [Fact]
        public void MergedImagesWithTakenNamesAreRenamedAndReported()
        {
            string source = TestFolders.NewFolder(), target = TestFolders.NewFolder();
            File.WriteAllText(Path.Combine(target, "a.jpg"), "local");
            File.WriteAllText(Path.Combine(target, "a_A.jpg"), "local too");
            File.WriteAllText(Path.Combine(source, "a.jpg"), "merged");
            File.WriteAllText(Path.Combine(source, "b.jpg"), "merged");

            Dictionary<string, string> renamed = IOUtil.CopyFiles(source, target, true, "_A");

            Assert.Equal(new Dictionary<string, string> { { "a.jpg", "a_A_A.jpg" } }, renamed);
            Assert.Equal("local", File.ReadAllText(Path.Combine(target, "a.jpg")));
            Assert.Equal("merged", File.ReadAllText(Path.Combine(target, "a_A_A.jpg")));
            Assert.True(File.Exists(Path.Combine(target, "b.jpg")));
        }

        [Fact]
        public void ProjectCopyLeavesOutExcludedFoldersAtAnyDepth()
        {
            string project = TestFolders.NewFolder(), copy = Path.Combine(TestFolders.NewFolder(), "export");
            Directory.CreateDirectory(Path.Combine(project, "Image", "thumbnails"));
            File.WriteAllText(Path.Combine(project, "p.sdf"), "");
            File.WriteAllText(Path.Combine(project, "Image", "1.jpg"), "");
            File.WriteAllText(Path.Combine(project, "Image", "thumbnails", "1.jpg"), "");

            IOUtil.CopyDirectoryRecursive(project, copy, new List<string> { "Thumbnails" });

            Assert.True(File.Exists(Path.Combine(copy, "p.sdf")));
            Assert.True(File.Exists(Path.Combine(copy, "Image", "1.jpg")));
            Assert.False(Directory.Exists(Path.Combine(copy, "Image", "thumbnails")));
            Assert.Equal(new[] { "1.jpg", "p.sdf" }, IOUtil.DirSearch(copy).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
