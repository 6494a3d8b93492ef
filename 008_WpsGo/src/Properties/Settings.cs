/*
 * Holds typed properties over the settings store. Each property reads and writes the base indexer
 * under its own name, and each default string is parsed into the property's type the first time
 * the setting is read. The shared instance keeps values in memory until Save() writes them.
 * MainWindow saves at once when the scan language changes, and again on close.
 */
using System;
using System.Configuration;

namespace WpsGo.Properties
{
    /// <summary>
    /// The user's settings, kept per user by System.Configuration; Save() writes them.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized makes the shared instance's setting access thread-safe. The cast back is
        /// needed because the method is typed to return the base class.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool AutoUpdate
        {
            // The indexer key must equal the setting's property name, so nameof keeps the two in
            // step. A renamed property becomes a different setting, and its old stored value is no
            // longer read.
            get => (bool)this[nameof(AutoUpdate)];
            set => this[nameof(AutoUpdate)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool HideDictionaryTip
        {
            get => (bool)this[nameof(HideDictionaryTip)];
            set => this[nameof(HideDictionaryTip)] = value;
        }

        /// <summary>
        /// When this is empty, which is the default, the splash skips the reconnect attempt and
        /// MainWindow opens the connect dialog.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastAddress
        {
            get => (string)this[nameof(LastAddress)];
            set => this[nameof(LastAddress)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastDeviceId
        {
            get => (string)this[nameof(LastDeviceId)];
            set => this[nameof(LastDeviceId)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastDictionaryLang
        {
            get => (string)this[nameof(LastDictionaryLang)];
            set => this[nameof(LastDictionaryLang)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0001-01-01T00:00:00")]
        public DateTime LastLaunchTime
        {
            get => (DateTime)this[nameof(LastLaunchTime)];
            set => this[nameof(LastLaunchTime)] = value;
        }

        /// <summary>
        /// RefreshScanLangs selects the language that matches both this code and
        /// LastScanLangOrientation. If none matches both, it falls back to the first language with
        /// this code.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("en")]
        public string LastScanLang
        {
            get => (string)this[nameof(LastScanLang)];
            set => this[nameof(LastScanLang)] = value;
        }

        /// <summary>
        /// True when the last scan language was a vertical one.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool LastScanLangOrientation
        {
            get => (bool)this[nameof(LastScanLangOrientation)];
            set => this[nameof(LastScanLangOrientation)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0001-01-01T00:00:00")]
        public DateTime NextUpdateTime
        {
            get => (DateTime)this[nameof(NextUpdateTime)];
            set => this[nameof(NextUpdateTime)] = value;
        }

        /// <summary>
        /// Set while the speech installer runs, so the dictionary opens again with its text.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RecoverDictFromTTS
        {
            get => (bool)this[nameof(RecoverDictFromTTS)];
            set => this[nameof(RecoverDictFromTTS)] = value;
        }
    }
}
