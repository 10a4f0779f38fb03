/*
 * Translates between the four computer-usage types and their source key hashes. Each usage type is
 * hashed once when the class loads. Lookups run from a hash to its usage type, then on to that
 * type's display name. The helper supplies both the hash for a key and the source id for a hash.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Helpers;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public static class ComputerUsageKeys
    {
        private const string Prefix = "ManicTime/";
        private const string ActiveKey = Prefix + "Active";
        private const string AwayKey = Prefix + "Away";
        private const string SessionLockedKey = Prefix + "SessionLocked";
        private const string PowerOffKey = Prefix + "PowerOff";

        /// <summary>
        /// Static fields initialize in text order, so these four hashes must stay above the maps
        /// that read them. SourceKeyHash converts implicitly to and from string here.
        /// </summary>
        public static readonly SourceKeyHash Active = GetKeyHashFromKey( ManicTimeUsageTypes.Active );
        public static readonly SourceKeyHash Away = GetKeyHashFromKey( ManicTimeUsageTypes.Away );
        public static readonly SourceKeyHash SessionLocked = GetKeyHashFromKey( ManicTimeUsageTypes.SessionLocked );
        public static readonly SourceKeyHash PowerOff = GetKeyHashFromKey( ManicTimeUsageTypes.PowerOff );

        /// <summary>
        /// If two usage types ever hashed to the same value, this initializer would throw and the
        /// class would fail to load.
        /// </summary>
        private static readonly Dictionary<string, string> ComputerUsageMap = new Dictionary<string, string>
        {
            { Active, ManicTimeUsageTypes.Active },
            { Away, ManicTimeUsageTypes.Away },
            { SessionLocked, ManicTimeUsageTypes.SessionLocked },
            { PowerOff, ManicTimeUsageTypes.PowerOff }
        };

        private static readonly Dictionary<string, string> ComputerUsageKeyMap = new Dictionary<string, string>
        {
            { ManicTimeUsageTypes.Active, ManicTimeUsageTypes.ActiveName },
            { ManicTimeUsageTypes.Away, ManicTimeUsageTypes.AwayName },
            { ManicTimeUsageTypes.SessionLocked, ManicTimeUsageTypes.SessionLockedName },
            { ManicTimeUsageTypes.PowerOff, ManicTimeUsageTypes.PowerOffName }
        };
        
        /// <summary>
        /// Holds the same hash-to-usage-type pairs as ComputerUsageMap, in the same direction,
        /// copied into a separate dictionary. A lookup with a null hash throws
        /// ArgumentNullException.
        /// </summary>
        private static readonly Dictionary<string, string> ComputerUsageMapInverted = ComputerUsageMap.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        public static string GetDisplayKeyFromKeyHash(string keyHash)
        {
            ComputerUsageMapInverted.TryGetValue( keyHash, out var displayKey );
            return displayKey;
        }

        /// <summary>
        /// Two lookups in turn. For example, the Active hash yields ManicTimeUsageTypes.Active and
        /// then ActiveName. An unknown hash returns null instead of throwing.
        /// </summary>
        public static string GetDisplayNameFromKeyHash(string keyHash)
        {
            var displayKey = GetDisplayKeyFromKeyHash( keyHash );
            return displayKey != null ? ComputerUsageKeyMap.GetValueOrDefault( displayKey ) : null;
        }

        public static string GetKeyHashFromKey(string key) => SourceWorkDayGroupHelper.GetKeyHashForKey(key);

        public static int GetGroupSourceIdFromKeyHash(string keyHash) => SourceWorkDayGroupHelper.GetSourceIdForKeyHash(keyHash);
    }
}
