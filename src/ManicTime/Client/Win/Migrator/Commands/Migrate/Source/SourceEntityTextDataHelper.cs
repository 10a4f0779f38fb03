/*
 * Turns a stored text-data XML fragment into key/value pairs. Hidden entries are dropped, and
 * related activity ids are rewritten through a map from source ids to new ids. The method is a
 * lazy iterator, so parsing, and any XML error, happens only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public static class SourceEntityTextDataHelper
    {
        public static IEnumerable<KeyValuePair<string, object>> GetMappedValuesFromTextData( string textData, Dictionary<int, int> relatedActivityIdMap )
        {
            if (string.IsNullOrWhiteSpace( textData ))
            {
                yield break;
            }

            if (textData[0] == 31) //Unit separator
            {
                // The separator prefix is removed so that XElement.Parse sees the root element
                // first.
                textData = textData.Substring( 1 );
            }

            var xElement = textData.IsNullOrWhiteSpace() ? null : XElement.Parse( textData );

            if (xElement == null)
            {
                yield break;
            }

            using (var xElementEnumerator = xElement.Elements().GetEnumerator())
            {
                while (xElementEnumerator.MoveNext())
                {
                    var child = xElementEnumerator.Current;
                    
                    if (child == null || child.Name.LocalName != "e" || child.Attribute( "k" ).Value == "Hidden")
                    {
                        continue;
                    }
                    // With a map, a RelatedActivityId whose value does not parse as an int, or is
                    // not in the map, is dropped. Without a map, it falls through and passes on as
                    // the raw string.
                    if (child.Attribute( "k" ).Value == "RelatedActivityId" && relatedActivityIdMap != null)
                    {
                        if (int.TryParse( child.Attribute( "v" ).Value, out int SourceRelatedActivityId ))
                        {
                            if (relatedActivityIdMap.ContainsKey( SourceRelatedActivityId ))
                            {
                                // Yields the mapped id as a boxed int. For example, v="5" with map
                                // {5: 12} yields (RelatedActivityId, 12). Every other entry's
                                // value is a string.
                                yield return new KeyValuePair<string, object>( child.Attribute( "k" ).Value, relatedActivityIdMap[SourceRelatedActivityId] );
                                continue;
                            }
                        }

                        continue;
                    }

                    yield return new KeyValuePair<string, object>( child.Attribute( "k" ).Value, child.Attribute( "v" ).Value );
                }
            }
        }
    }
}
