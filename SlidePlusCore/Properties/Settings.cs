namespace SlidePlusCore.Properties
{
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized. Every caller shares this one instance through Default.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// User-scoped values are stored per user and are kept only once Save is called. This one
        /// is empty until a sign-in stores an address.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastEmail
        {
            get
            {
                return ((string)(this["LastEmail"]));
            }
            set
            {
                this["LastEmail"] = value;
            }
        }

        /// <summary>
        /// Encrypted with EncryptString.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastPassword
        {
            get
            {
                return ((string)(this["LastPassword"]));
            }
            set
            {
                this["LastPassword"] = value;
            }
        }

        /// <summary>
        /// The default is false, so a first run starts signed out.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsLoggedIn
        {
            get
            {
                return ((bool)(this["IsLoggedIn"]));
            }
            set
            {
                this["IsLoggedIn"] = value;
            }
        }

        /// <summary>
        /// Application-scoped settings have no setter because ApplicationSettingsBase treats them
        /// as read-only at run time. They come from the config file or from this default.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("addin")]
        public string AppId
        {
            get
            {
                return ((string)(this["AppId"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://account.vendor.example")]
        public string AccountServer
        {
            get
            {
                return ((string)(this["AccountServer"]));
            }
        }
    }
}
