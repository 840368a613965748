using System.Configuration;

namespace Flow.Properties
{
    /// <summary>
    /// The program's own settings (Flow.exe.config). ExceptionContext "DEBUG" keeps unhandled
    /// errors out of the log while the error report is still offered.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("RELEASE")]
        public string ExceptionContext
        {
            get { return (string)this["ExceptionContext"]; }
        }
    }
}
