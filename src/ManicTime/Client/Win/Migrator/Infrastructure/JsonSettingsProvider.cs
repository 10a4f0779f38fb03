using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator
{
	/// <summary>
	/// The serializer settings that the program reads and writes its JSON with: Json.NET's
	/// defaults.
	/// </summary>
	public static class JsonSettingsProvider
	{
		public static JsonSerializerSettings GetSettings()
		{
			return new JsonSerializerSettings();
		}
	}
}
