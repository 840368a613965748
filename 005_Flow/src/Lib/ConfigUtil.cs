using System;
using System.Configuration;

namespace Flow.Lib
{
    /// <summary>
    /// Switches in the program's .config file (appSettings), e.g.
    /// &lt;add key="RENDER_GS_EXTERNAL" value="true" /&gt;.
    /// </summary>
    public static class ConfigUtil
    {
        /// <summary>
        /// True when the setting is "true" (any case) or "1"; false when it is missing or anything
        /// else.
        /// </summary>
        public static bool GetBoolSetting(string key)
        {
            string value = ConfigurationManager.AppSettings[key];
            if (value == null)
                return false;
            value = value.Trim();
            return value == "1" || String.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
