/*
 * Exposes the program's configuration as read-only strings through one shared settings object.
 * Each property reads its value by name from the ApplicationSettingsBase indexer, so the value
 * comes from the application config file when that file holds one and from the DefaultSettingValue
 * attribute otherwise. Because every setting is application-scoped and has only a getter, the
 * program reads these values but cannot change or save them at run time.
 */
using System.Configuration;

namespace Flow.Properties
{
    /// <summary>
    /// The program's own settings (Flow.exe.config). ExceptionContext "DEBUG" keeps unhandled
    /// errors out of the log while the error report is still offered; the others are the
    /// addresses of outside services and pages, and the subjects service's login.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns the settings object as a SettingsBase wrapper that locks around
        /// property access, so several threads can share it; the cast gives it back its own type.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The one instance every caller shares; it exists as soon as the class is first used, so
        /// callers need no setup step.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// With ApplicationScopedSetting, an edit to the config file takes effect at the next
        /// start; nothing the program does can write it back.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("RELEASE")]
        public string ExceptionContext
        {
            // The indexer key must equal the property name exactly; with any other key, reading
            // the value throws instead of returning the default.
            get { return (string)this["ExceptionContext"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://orders.example/activationservice/orderseq")]
        public string OrderNumberServiceUrl
        {
            get { return (string)this["OrderNumberServiceUrl"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://events-api.example/V1/apoinfo")]
        public string LTEventsUrl
        {
            get { return (string)this["LTEventsUrl"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://qa-aidevent.labservice.example/V1/presign")]
        public string LTPresignUrl
        {
            get { return (string)this["LTPresignUrl"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://api-ms.pictures.example:443/picture-day-subjects-exp-api-prod/api/subjects")]
        public string LTSubjectsUrl
        {
            get { return (string)this["LTSubjectsUrl"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://qa-api-ms.pictures.example:443/mysql-sys-api-qa/api/getSubjects")]
        public string LTSubjectsQaUrl
        {
            get { return (string)this["LTSubjectsQaUrl"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("demo-app-user")]
        public string LTSubjectsUser
        {
            get { return (string)this["LTSubjectsUser"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("PASSWORD_PLACEHOLDER")]
        public string LTSubjectsPassword
        {
            get { return (string)this["LTSubjectsPassword"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("CLIENT_ID_PLACEHOLDER")]
        public string LTSubjectsClientId
        {
            get { return (string)this["LTSubjectsClientId"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("CLIENT_SECRET_PLACEHOLDER")]
        public string LTSubjectsClientSecret
        {
            get { return (string)this["LTSubjectsClientSecret"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://support.example/en/collections/2477860-flow")]
        public string SupportPageUrl
        {
            get { return (string)this["SupportPageUrl"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://vendor.example/support/flow-changelog/")]
        public string ChangeLogUrl
        {
            get { return (string)this["ChangeLogUrl"]; }
        }
    }
}
