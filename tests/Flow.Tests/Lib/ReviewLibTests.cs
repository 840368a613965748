using System.IO;
using Flow.Lib.Preferences;
using Xunit;

namespace Flow.Tests.Lib
{
    /// <summary>
    /// Preferences the program reads before anyone has set them, as a first start stores them in
    /// the master database and reads them back.
    /// </summary>
    public class ReviewLibTests
    {
        public ReviewLibTests()
        {
            TestFolders.Use();
        }

        static PreferenceManager FirstStartPreferences()
        {
            return PreferenceManager.GetPreferenceManager(new PreferenceManager().GetSerializationData());
        }

        [Fact]
        public void LayoutPrintToImageRendersAtAScaleTheSetupDialogOffers()
        {
            // DesignerController.Print and the batch render multiply the page's pixel size by
            // RenderQuality (FrameworkElementRenderService.RenderToDisk); the setup dialog lists 1 to 10.
            Assert.InRange(FirstStartPreferences().Layout.Designer.RenderQuality, 1, 10);
        }

        [Fact]
        public void UploadQueuePanelCanListTheDefaultQueueFolderBeforeAnythingWasQueued()
        {
            string defaultQueue = new PreferenceManager().Application.LabOrderQueueDirectory;
            if (Directory.Exists(defaultQueue) && Directory.GetFileSystemEntries(defaultQueue).Length == 0)
                Directory.Delete(defaultQueue);

            // LabUploadStatusPanel's Refresh lists the queue folder's job folders.
            Assert.Empty(Directory.GetDirectories(FirstStartPreferences().Application.LabOrderQueueDirectory));
        }
    }
}
