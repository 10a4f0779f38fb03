using System;
using System.Collections.Generic;
using Finkit.ManicTime.Shared.TimeSheet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    /// <summary>
    /// The settings of a FreshBooks tag source instance, had by casting the instance's settings
    /// text.
    /// </summary>
    public class SourceFreshBooksTagSourceSettings
    {
        public bool EnableRounding { get; set; }
        public FreshBooksSyncGroupOption GroupByOption { get; set; }
        public FreshBooksOAuthCredentials FreshBooksOAuthCredentials { get; set; }
        public FreshBooksProjectDto[] ProjectModelItems { get; set; }
        public DateTime? LastWorkUpdateFrom { get; set; }
        public DateTime? LastWorkUpdateTo { get; set; }
        public bool NeverRoundToZero { get; set; }
        public int RoundingPrecisionInMinutes { get; set; }
        public RoundingOption RoundingOption { get; set; }

        public static explicit operator SourceFreshBooksTagSourceSettings(string settings) => JsonConvert.DeserializeObject<SourceFreshBooksTagSourceSettings>(settings);
    }

    /// <summary>
    /// How FreshBooks time entries are grouped; the stored number is kept as it is.
    /// </summary>
    public enum FreshBooksSyncGroupOption
    {
    }

    /// <summary>
    /// The FreshBooks sign-in; its values are carried over as they were stored.
    /// </summary>
    public class FreshBooksOAuthCredentials
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }

    /// <summary>
    /// A FreshBooks project; its values are carried over as they were stored.
    /// </summary>
    public class FreshBooksProjectDto
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
