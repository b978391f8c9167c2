using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Jaldatra.CydeTro.Utils
{
    /// <summary>
    /// Data kept on the phone: the ReportID given by the service (0 = never reported) and the
    /// contacts of the last report sent.
    /// </summary>
    public static class ConfigUtils
    {
        static ISettings Settings => CrossSettings.Current;

        public static int ReportID
        {
            get { return Settings.GetValueOrDefault(nameof(ReportID), 0); }
            set { Settings.AddOrUpdateValue(nameof(ReportID), value); }
        }

        public static string Name
        {
            get { return Settings.GetValueOrDefault(nameof(Name), ""); }
            set { Settings.AddOrUpdateValue(nameof(Name), value); }
        }

        public static string Email
        {
            get { return Settings.GetValueOrDefault(nameof(Email), ""); }
            set { Settings.AddOrUpdateValue(nameof(Email), value); }
        }

        public static string Phone
        {
            get { return Settings.GetValueOrDefault(nameof(Phone), ""); }
            set { Settings.AddOrUpdateValue(nameof(Phone), value); }
        }
    }
}
