/*
 * Exercises the hot folder watcher in two ways. In the first, the watcher runs on its own
 * background worker; the test waits for the seed event, writes one new image and expects exactly
 * that path reported as added. In the second, direct calls to ScanHotfolderForChanges are used:
 * the first scan seeds, and later scans report only image files that were added or removed. Events
 * are collected into lists and compared with exact paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Flow.Lib;
using Flow.Lib.AsyncWorker;
using Flow.Tests.Lib;
using Xunit;

namespace Flow.Tests.Capture
{
    public class HotFolderWatcherTests
    {
        [Fact]
        public void RunningWatcherSeesAnImageTheCameraWritesIntoTheHotFolder()
        {
            string hotFolder = TestFolders.NewFolder();
            // This file exists before Start, so the final assertion expects it not to appear among
            // the added images.
            File.WriteAllBytes(Path.Combine(hotFolder, "IMG_0000.JPG"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            var watcher = new HotFolderWatcher(new BackgroundWorker()) { HotfolderDirectory = hotFolder };
            var added = new List<string>();
            var seeded = new ManualResetEventSlim();
            var seen = new ManualResetEventSlim();
            watcher.SeedHotfolder += (s, e) => seeded.Set();
            watcher.ImageFilesAdded += (s, e) => { added.AddRange(e.Data); seen.Set(); };

            watcher.Start();
            try
            {
                // Writing the shot only after the seed event makes it a change to report. The
                // 5-second waits fail the test instead of hanging when an event never arrives.
                Assert.True(seeded.Wait(5000));
                string shot = Path.Combine(hotFolder, "IMG_0001.JPG");
                File.WriteAllBytes(shot, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });

                Assert.True(seen.Wait(5000));
                Assert.Equal(new[] { shot }, added);
            }
            finally
            {
                // Stop runs even when an assertion fails, so the watcher does not keep running
                // after the test.
                watcher.Stop();
            }
        }

        [Fact]
        public void FirstScanSeedsThenOnlyImageChangesAreReported()
        {
            string hotFolder = TestFolders.NewFolder();
            string old = Path.Combine(hotFolder, "old.jpg");
            File.WriteAllText(old, "x");
            var watcher = new HotFolderWatcher(new BackgroundWorker()) { HotfolderDirectory = hotFolder };
            var seeded = new List<string>();
            var added = new List<string>();
            var removed = new List<string>();
            watcher.SeedHotfolder += (s, e) => seeded.AddRange(e.Data);
            watcher.ImageFilesAdded += (s, e) => added.AddRange(e.Data);
            watcher.ImageFilesRemoved += (s, e) => removed.AddRange(e.Data);

            // On the first scan, old.jpg is reported through SeedHotfolder, not ImageFilesAdded.
            watcher.ScanHotfolderForChanges();
            string png = Path.Combine(hotFolder, "new.png");
            File.WriteAllText(png, "x");
            // notes.txt is expected in no list, so non-image files are ignored while the png
            // counts as an image.
            File.WriteAllText(Path.Combine(hotFolder, "notes.txt"), "x");
            File.Delete(old);
            watcher.ScanHotfolderForChanges();
            // A repeated scan with nothing changed must report nothing, so each path appears in
            // its list exactly once.
            watcher.ScanHotfolderForChanges();

            Assert.Equal(new[] { old }, seeded);
            Assert.Equal(new[] { png }, added);
            Assert.Equal(new[] { old }, removed);
        }
    }
}
