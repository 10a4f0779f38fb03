/*
 * Reads the auto-tag timeline's text data through SourceTextData, so each entry is its stored
 * text, or null when the key is absent. DefaultTags is the only entry turned into a number.
 */
using System.Globalization;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    public class AutoTagTimelineTextData : SourceTextData
    {
        /// <summary>
        /// Private, so Parse is the only way to build one.
        /// </summary>
        private AutoTagTimelineTextData(string textData) : base(textData)
        {
        }

        public string ReferenceTimelines => Get("ReferenceTimelines");
        public string Rules => Get("Rules");
        public string RuleFieldDescriptors => Get("RuleFieldDescriptors");
        /// <summary>
        /// Parsed with the invariant culture, so "12" gives 12. An absent entry gives null. Text
        /// that is not a whole number makes int.Parse throw.
        /// </summary>
        public int? DefaultTags => Get("DefaultTags") is string value ? int.Parse(value, CultureInfo.InvariantCulture) : (int?)null;
        public string IgnoreTaggedEvents => Get("IgnoreTaggedEvents");
        public string IgnoreCommentedEvents => Get("IgnoreCommentedEvents");
        public string IgnoreSmallerIntervals => Get("IgnoreSmallerIntervals");
        public string CommentedEventsCombineMethod => Get("CommentedEventsCombineMethod");
        public string ShouldOverwriteTags => Get("ShouldOverwriteTags");

        public static AutoTagTimelineTextData Parse(string textData) => new AutoTagTimelineTextData(textData);
    }
}
