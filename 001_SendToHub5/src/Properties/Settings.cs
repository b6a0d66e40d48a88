/*
 * Typed, read-only application settings: each property reads its value by name through the
 * indexer, which falls back to the DefaultSettingValue text when the config file has none. Default
 * hands out one synchronized instance shared by all callers. The server name feeds TpcServer, and
 * CGI_GetWellList is the path the main form probes to choose between the current and legacy server
 * calls.
 */
using System.Configuration;

namespace SendToHub5.Properties
{
    /// <summary>
    /// The server address, the CGI paths and the server's folders. App.config carries the same
    /// values, so SendToHub5.exe.config can point the program at another server.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so reads from pool threads and the form's thread go
        /// through a lock.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// These settings are application scoped and have no setters, so a value changes only
        /// through the config file, not at run time.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("localhost")]
        public string server
        {
            get { return (string)this["server"]; }
        }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("30000")]
        public int WebTimeout
        {
            // The default text "30000" is converted to int by the settings machinery; at
            // milliseconds that is 30 seconds.
            get { return (int)this["WebTimeout"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("/cgi-bin/welllist.cgi")]
        public string CGI_GetWellList
        {
            get { return (string)this["CGI_GetWellList"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("/cgi-bin/tracelist.cgi")]
        public string CGI_GetTraces
        {
            get { return (string)this["CGI_GetTraces"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("/cgi-bin/getdata.cgi")]
        public string CGI_GetData
        {
            get { return (string)this["CGI_GetData"]; }
        }

        /// <summary>
        /// The Param values begin with "?", so each is a complete query string rather than a path.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("?T=depth")]
        public string Param_DepthData
        {
            get { return (string)this["Param_DepthData"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("?T=time")]
        public string Param_TimeData
        {
            get { return (string)this["Param_TimeData"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("/cgi-bin/jobname.cgi")]
        public string CGI_GetJobname
        {
            get { return (string)this["CGI_GetJobname"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("/cgi-bin/sendtohub.cgi")]
        public string CGI_SendToHub
        {
            get { return (string)this["CGI_SendToHub"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("/cgi-bin/datagateway.cgi")]
        public string CGI_DataGateway
        {
            get { return (string)this["CGI_DataGateway"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("/cgi-bin/edrdata.cgi")]
        public string CGI_EDRData
        {
            get { return (string)this["CGI_EDRData"]; }
        }

        /// <summary>
        /// ServerMailQ and ServerDataPath begin and end with "/", so a file name can follow them
        /// directly.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("/mailq/")]
        public string ServerMailQ
        {
            get { return (string)this["ServerMailQ"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("/data/")]
        public string ServerDataPath
        {
            get { return (string)this["ServerDataPath"]; }
        }
    }
}
