namespace CardReader.Properties
{
    using System.Configuration;

    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        public enum ProxyTypeEnum
        {
            None,
            Auto,
            Custom
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string Token
        {
            get { return ((string)(this["Token"])); }
            set { this["Token"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string WorkDir
        {
            get { return ((string)(this["WorkDir"])); }
            set { this["WorkDir"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("None")]
        public ProxyTypeEnum ProxyType
        {
            get { return ((ProxyTypeEnum)(this["ProxyType"])); }
            set { this["ProxyType"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string ProxyAddress
        {
            get { return ((string)(this["ProxyAddress"])); }
            set { this["ProxyAddress"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("8080")]
        public int ProxyPort
        {
            get { return ((int)(this["ProxyPort"])); }
            set { this["ProxyPort"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string ProxyUser
        {
            get { return ((string)(this["ProxyUser"])); }
            set { this["ProxyUser"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string ProxyPass
        {
            get { return ((string)(this["ProxyPass"])); }
            set { this["ProxyPass"] = value; }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("http://127.0.0.1:5080/")]
        public string Url
        {
            get { return ((string)(this["Url"])); }
        }
    }
}
