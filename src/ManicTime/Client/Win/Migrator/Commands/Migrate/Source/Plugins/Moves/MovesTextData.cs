/*
 * Exposes the Moves timeline's text data entries through SourceTextData. Each property is the
 * entry's text, or null when absent.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves
{
    public class MovesTextData : SourceTextData
    {
        private MovesTextData(string textData) : base(textData)
        {
        }

        public string Connection => Get("Connection");
        public string Settings => Get("Settings");

        public static MovesTextData Parse(string textData) => new MovesTextData(textData);
    }
}
