using System;
using System.Data.SqlServerCe;
using System.IO;
using Flow.Controller;
using Flow.Schema;
using Flow.Tests.Lib;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using Xunit;

namespace Flow.Tests.Preferences
{
    public class StartAndErrorReportTests
    {
        /// <summary>
        /// The error report attaches the file of the log target named "logfile", its path
        /// evaluated the way ExceptionController does it.
        /// </summary>
        [Fact]
        public void TheShippedLogConfigurationWritesTheFileTheErrorReportSends()
        {
            var config = new XmlLoggingConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NLog.config"));

            var target = config.FindTargetByName("logfile") as FileTarget;

            Assert.NotNull(target);
            string logFilePath = SimpleLayout.Evaluate(target.FileName.ToString()).Replace('/', Path.DirectorySeparatorChar).Replace("'", "");
            string expected = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Flow", "Logs", "Flow.log");
            Assert.Equal(expected, new FileInfo(logFilePath).FullName);
            Assert.Contains(config.LoggingRules, rule => rule.Targets.Contains(target));
        }

        /// <summary>
        /// Opening Capture turns on auto print when the project's trigger AppActionTriggers names
        /// is set; the master database's triggers must have it under that id.
        /// </summary>
        [Fact]
        public void TheCaptureStartTriggerIsTheAutoPrintTriggerOfTheMasterDatabase()
        {
            string path = Path.Combine(TestFolders.NewFolder(), "FlowMaster.sdf");
            DatabaseInstaller.CreateFlowMaster(path);

            using (var connection = new SqlCeConnection("Data Source=" + path))
            {
                connection.Open();
                var command = new SqlCeCommand("SELECT EventTriggerDesc FROM EventTrigger WHERE EventTriggerID = @id", connection);
                command.Parameters.AddWithValue("@id", AppActionTriggers.BeforeCaptureStart);
                Assert.Equal("Turn on auto print", command.ExecuteScalar());
            }
        }
    }
}
