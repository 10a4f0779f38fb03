/*
 * Converts an auto-tag timeline's serialized text into a key/value property map. It parses the
 * text once, copies the list-like settings unconditionally, and adds the optional flags only when
 * the parsed value is present.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline
{
    public static class AutoTagTimelineHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var autoTagTimelineTextData = AutoTagTimelineTextData.Parse(textData);
            var result = new Dictionary<string, object>();
            result.Add("ReferenceTimelines", autoTagTimelineTextData.ReferenceTimelines);
            result.Add("Rules", autoTagTimelineTextData.Rules);
            result.Add("RuleFieldDescriptors", autoTagTimelineTextData.RuleFieldDescriptors);
            // A missing DefaultTags value is stored as 0, so this key is always present.
            result.Add("DefaultTags", autoTagTimelineTextData.DefaultTags != null ? autoTagTimelineTextData.DefaultTags.Value : 0);

            // Unlike the four keys above, each of these optional keys is left out of the map
            // entirely when its parsed value is null.
            if (autoTagTimelineTextData.IgnoreTaggedEvents != null)
                result.Add("IgnoreTaggedEvents", autoTagTimelineTextData.IgnoreTaggedEvents);

            if (autoTagTimelineTextData.IgnoreCommentedEvents != null)
                result.Add("IgnoreCommentedEvents", autoTagTimelineTextData.IgnoreCommentedEvents);

            if (autoTagTimelineTextData.IgnoreSmallerIntervals != null)
                result.Add("IgnoreSmallerIntervals", autoTagTimelineTextData.IgnoreSmallerIntervals);

            // The key is written as EventsCombineMethod even though the value comes from
            // CommentedEventsCombineMethod.
            if (autoTagTimelineTextData.CommentedEventsCombineMethod != null)
                result.Add("EventsCombineMethod", autoTagTimelineTextData.CommentedEventsCombineMethod);

            if (autoTagTimelineTextData.ShouldOverwriteTags != null)
                result.Add("ShouldOverwriteTags", autoTagTimelineTextData.ShouldOverwriteTags);

            properties = result;
            // No path in this method returns false.
            return true;
        }
    }
}
