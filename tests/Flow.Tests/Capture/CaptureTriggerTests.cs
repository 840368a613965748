/*
 * Builds a fresh master database file and checks five trigger ids taken from program constants.
 * For each id, the EventTrigger row must carry the expected description, so each constant points
 * at the trigger of that meaning.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using Flow.Controller;
using Flow.Schema;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Lib;
using Xunit;

namespace Flow.Tests.Capture
{
    public class CaptureTriggerTests
    {
        /// <summary>
        /// Hot-folder auto-assignment, the ticket scan and opening Capture (auto print) read
        /// project event triggers by id; each id must be the master database's trigger of that
        /// meaning.
        /// </summary>
        [Fact]
        public void CaptureTriggerIdsAreTheMasterDatabaseTriggersOfThatMeaning()
        {
            // A new folder each run means the test reads only what CreateFlowMaster writes, with
            // no file left by an earlier run.
            string path = Path.Combine(TestFolders.NewFolder(), "FlowMaster.sdf");
            DatabaseInstaller.CreateFlowMaster(path);
            var expected = new Dictionary<int, string>
            {
                { (int)EventTrigger.Tag.HotfolderImageLoaded, "Assign each new hot folder image" },
                { (int)EventTrigger.Tag.FileNamePatternDetected, "Assign hot folder images named by ticket" },
                { FlowEventTriggers.TriggerType.OnScanSubjectId, "Assign hot folder images after a search" },
                { FlowEventTriggers.TriggerType.OnScanSubjectIdShowOrderEntry, "Show order entry after a search" },
                { AppActionTriggers.BeforeCaptureStart, "Turn on auto print" },
            };

            using (var connection = new SqlCeConnection("Data Source=" + path))
            {
                connection.Open();
                foreach (var trigger in expected)
                {
                    // ExecuteScalar gives the first column of the first row. An id with no row
                    // yields null, which fails the comparison with the expected text instead of
                    // throwing.
                    var command = new SqlCeCommand("SELECT EventTriggerDesc FROM EventTrigger WHERE EventTriggerID = @id", connection);
                    command.Parameters.AddWithValue("@id", trigger.Key);
                    Assert.Equal(trigger.Value, command.ExecuteScalar());
                }
            }
        }
    }
}
