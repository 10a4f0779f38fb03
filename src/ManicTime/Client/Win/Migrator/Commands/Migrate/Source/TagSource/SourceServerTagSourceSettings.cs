/*
 * Holds the server id of a tag source's settings, parsed from JSON text by an explicit cast.
 */
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public class SourceServerTagSourceSettings
    {
        public int ServerId { get; set; }

        public static explicit operator SourceServerTagSourceSettings(string settings) => JsonConvert.DeserializeObject<SourceServerTagSourceSettings>(settings);
    }
}
