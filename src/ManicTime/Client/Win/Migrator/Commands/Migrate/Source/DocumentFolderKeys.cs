/*
 * Translates between the two document usage types, websites and files, and their source key
 * hashes. Lookups run from a hash to its document type, then to its folder display name. The
 * helper supplies the hash and the source id.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.DocumentTracking;
using Finkit.ManicTime.Shared.Helpers;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class DocumentFolderKeys
    {
        private static readonly string WebSiteUsageType = DocumentTypes.WebSite;
        private static readonly string FileUsageType = DocumentTypes.File;

        /// <summary>
        /// Static fields initialize in text order, so these must stay above the maps that read
        /// them.
        /// </summary>
        public static readonly SourceKeyHash WebSites = GetKeyHashFromKey( WebSiteUsageType );
        public static readonly SourceKeyHash Files = GetKeyHashFromKey( FileUsageType );

        private static readonly Dictionary<string, string> DocumentFolderMap = new Dictionary<string, string>
        {
            { WebSites, WebSiteUsageType },
            { Files, FileUsageType }
        };

        private static readonly Dictionary<string, string> DocumentFolderKeyMap = new Dictionary<string, string>
        {
            { WebSiteUsageType, ManicTimeDocumentFolders.WebSites },
            { FileUsageType, ManicTimeDocumentFolders.Files }
        };
        
        /// <summary>
        /// Holds the same hash-to-type pairs as DocumentFolderMap, copied. A lookup with a null
        /// hash throws ArgumentNullException.
        /// </summary>
        private static readonly Dictionary<string, string> DocumentFolderMapInverted = DocumentFolderMap.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        public static string GetDisplayKeyFromKeyHash(string keyHash)
        {
            DocumentFolderMapInverted.TryGetValue( keyHash, out var displayKey );
            return displayKey;
        }

        /// <summary>
        /// The Files hash yields DocumentTypes.File and then ManicTimeDocumentFolders.Files. An
        /// unknown hash gives null rather than an exception.
        /// </summary>
        public static string GetDisplayNameFromKeyHash(string keyHash)
        {
            var displayKey = GetDisplayKeyFromKeyHash( keyHash );
            return displayKey != null ? DocumentFolderKeyMap.GetValueOrDefault( displayKey ) : null;
        }

        public static string GetKeyHashFromKey(string key) => SourceWorkDayGroupHelper.GetKeyHashForKey(key);

        public static int GetFolderSourceIdFromKeyHash(string keyHash) => SourceWorkDayGroupHelper.GetSourceIdForKeyHash(keyHash);
    }
}
