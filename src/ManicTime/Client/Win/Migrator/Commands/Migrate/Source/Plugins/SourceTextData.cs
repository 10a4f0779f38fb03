using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins
{
    /// <summary>
    /// A plug-in timeline's text data, read as SourceEntityTextDataHelper reads it: the value of
    /// each e entry by its key, as text. A key the text data does not hold gives null.
    /// </summary>
    public abstract class SourceTextData
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        protected SourceTextData(string textData)
        {
            foreach (var pair in SourceEntityTextDataHelper.GetMappedValuesFromTextData(textData, null))
            {
                values[pair.Key] = (string)pair.Value;
            }
        }

        protected string Get(string key) => values.TryGetValue(key, out var value) ? value : null;
    }
}
