/*
 * Drives a NotificationProgressInfo through display, increment, step and completion with a
 * recording display attached. It then checks the exact sequence of messages and percentages that
 * reach the display.
 */
using System.Collections.Generic;
using Flow.Lib;
using Xunit;

namespace Flow.Tests.Lib
{
    public class NotificationProgressInfoTests
    {
        private class RecordingDisplay : IShowsNotificationProgress
        {
            public readonly List<string> Shown = new List<string>();

            public void ShowNotification(NotificationProgressInfo info)
            {
                Shown.Add("show " + info.Message);
            }

            public void UpdateNotification(NotificationProgressInfo info)
            {
                Shown.Add(info.Progress + "% " + info.Message + (info.IsComplete ? " done" : ""));
            }
        }

        [Fact]
        public void CountedStepsUpdateMessageAndPercentage()
        {
            var display = new RecordingDisplay();
            var info = new NotificationProgressInfo("Importing", 0, 4, 1, "Subject {0} of {1}") { NotificationProgress = display };

            info.Display();
            info++;
            info.Step();
            info.Complete("Imported");

            // With 4 steps of 1, each advance adds 25%: after ++ it is 1 of 4 (25%), after Step 2
            // of 4 (50%), and Complete jumps to 100% with its own message. The first entry uses
            // the format string, not "Importing".
            Assert.Equal(new[] { "show Subject 0 of 4", "25% Subject 1 of 4", "50% Subject 2 of 4", "100% Imported done" }, display.Shown);
        }
    }
}
