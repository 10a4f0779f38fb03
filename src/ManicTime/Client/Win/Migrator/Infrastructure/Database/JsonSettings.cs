using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Infrastructure.Database
{
    /// <summary>
    /// The program's one set of JSON settings, under the name the source reader uses.
    /// </summary>
    public static class JsonSettings
    {
        public static JsonSerializerSettings Default => JsonSettingsProvider.GetSettings();
    }
}
