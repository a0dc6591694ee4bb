using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace WelvaNia.Helpers
{
    public static class Settings
    {
        const string GeneralSettingsKey = "general_settings";

        static ISettings AppSettings => CrossSettings.Current;

        /// <summary>
        /// The logged-in promoter as a serialized SettingModel; empty when logged out.
        /// </summary>
        public static string GeneralSettings
        {
            get { return AppSettings.GetValueOrDefault(GeneralSettingsKey, string.Empty); }
            set { AppSettings.AddOrUpdateValue(GeneralSettingsKey, value); }
        }
    }
}
