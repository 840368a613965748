/*
 * Checks the designer's output naming and print settings. BuildOutputFilename joins folder, prefix
 * and zero-padded number. GetNextOutputFilename, given the master context, returns the path of a
 * subject-named file already present. PrintSettingsRepository saves settings and loads them back,
 * and ImageTypes maps image-type labels to ids. The settings test writes to the shared master
 * database and puts the earlier settings back at its end.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Flow.Designer.Lib.Service;
using Flow.Designer.Model.Settings;
using Flow.Designer.Model.Project;
using Flow.Tests.Lib;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.Designer
{
    /// <summary>
    /// Printing a layout to an image file names the file from the settings' prefix and running
    /// number; an image item set to a subject image picks it by its image type label.
    /// </summary>
    [Collection("Schema")]
    public class OutputNamingTests
    {
        public OutputNamingTests()
        {
            WpfStandIns.Register();
        }

        [Fact]
        public void ImageFilesArePrefixAndZeroPaddedNumber()
        {
            var service = new LayoutSaveImageService();

            // The number is padded to the width given: 7 at width 4 gives 0007. A longer number
            // such as 12345 is kept whole, not cut.
            Assert.Equal(Path.Combine("out", "Layout0007.jpg"), service.BuildOutputFilename("out", "Layout", 7, 4, ".jpg"));
            Assert.Equal(Path.Combine("out", "Layout12345.jpg"), service.BuildOutputFilename("out", "Layout", 12345, 4, ".jpg"));

            // A file named after the subject that is already in the folder is written over.
            service.FlowMasterDataContext = SchemaBed.Master;
            string named = Path.Combine(TestFolders.NewFolder(), "Ann Lee.jpg");
            File.WriteAllText(named, "");
            // Runs on a task with a ten-second wait, so a lookup that never returns fails the test
            // instead of stopping the run.
            Task<string> next = Task.Run(() => service.GetNextOutputFilename(Path.GetDirectoryName(named), "Ann Lee.jpg"));
            Assert.True(next.Wait(10000));
            Assert.Equal(named, next.Result);
        }

        [Fact]
        public void SavedPrintSettingsAreLoadedBack()
        {
            var repository = new PrintSettingsRepository();
            var before = repository.Load(SchemaBed.Master);
            var settings = new PrintSettings { PrintDestination = PrintSettings.PrintDestiations.Printer, ImageFormat = "png", ImageOutputFolderPath = TestFolders.NewFolder(), ImageDPI = 150, UseSubjectNameInFileName = true };

            repository.Save(settings);
            var read = repository.Load();

            Assert.Equal(PrintSettings.PrintDestiations.Printer, read.PrintDestination);
            Assert.Equal("png", read.ImageFormat);
            Assert.Equal(settings.ImageOutputFolderPath, read.ImageOutputFolderPath);
            Assert.Equal(150, read.ImageDPI);
            Assert.True(read.UseSubjectNameInFileName);
            // Saving the settings read first keeps this change from reaching later tests on the
            // same master database.
            repository.Save(before);
        }

        [Fact]
        public void ImageTypeLabelsMapToTheIdsTheImageItemsLookUp()
        {
            var types = ImageTypes.Build(null, null);

            Assert.Equal(1, types.GetFieldValue("Proof 1"));
            Assert.Equal(120, types.GetFieldValue("Proof 120"));
            Assert.Equal(9999999, types.GetFieldValue("Primary Image"));
            Assert.Equal(8888888, types.GetFieldValue("Group Photo"));
            // Proof labels stop at 120; the next one is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => types.GetFieldValue("Proof 121"));
        }
    }
}
