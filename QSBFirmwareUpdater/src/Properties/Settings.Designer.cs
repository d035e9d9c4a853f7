namespace QSBFirmwareUpdater.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FirmwareDownloadFile
        {
            get
            {
                return ((string)(this["FirmwareDownloadFile"]));
            }
            set
            {
                this["FirmwareDownloadFile"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LastSerialNumberUpdated
        {
            get
            {
                return ((int)(this["LastSerialNumberUpdated"]));
            }
            set
            {
                this["LastSerialNumberUpdated"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DownloadFromFile
        {
            get
            {
                return ((bool)(this["DownloadFromFile"]));
            }
            set
            {
                this["DownloadFromFile"] = value;
            }
        }
    }
}
