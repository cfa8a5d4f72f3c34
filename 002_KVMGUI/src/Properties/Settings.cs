using System.Collections.Specialized;
using System.Configuration;

namespace KVM.GUI.Properties
{
    /// <summary>
    /// The program's application settings, read from KVM.GUI.dll.config; a missing entry takes the
    /// default value given here.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings _default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return _default; }
        }

        /// <summary>
        /// The languages offered in the general settings, as culture names. The program ships only
        /// the English texts.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString><string>en</string><string>en-GB</string></ArrayOfString>")]
        public StringCollection PossibleLanguages
        {
            get { return (StringCollection)this["PossibleLanguages"]; }
        }
    }
}
