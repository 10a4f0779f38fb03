using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    /// <summary>
    /// Document of the last active tag controller state; LastActiveTagDatabase stores it as given.
    /// </summary>
    public class LastActiveTagController
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
