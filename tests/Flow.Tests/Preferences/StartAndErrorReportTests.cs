using System;
using System.IO;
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
    }
}
