using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public static class SourceWorkDayGroupHelper
    {
        /// <summary>
        /// The key hash of a key, as the old database keeps it in its Key columns: the first four
        /// bytes of the MD5 of the lower-case key, read as a non-negative number in decimal. The
        /// same key always gives the same hash, whatever its case.
        /// </summary>
        public static string GetKeyHashForKey(string key)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key.ToLowerInvariant()));
                return (BitConverter.ToInt32(hash, 0) & int.MaxValue).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// A folder or group that the old database keys by a key hash has that hash as its id.
        /// </summary>
        public static int GetSourceIdForKeyHash(string keyHash) => int.Parse(keyHash, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A key hash of the well-known folders and groups, taken as its text where a string is wanted.
    /// </summary>
    public sealed class SourceKeyHash
    {
        public SourceKeyHash(string keyHash)
        {
            KeyHash = keyHash;
        }

        public string KeyHash { get; }

        public static implicit operator SourceKeyHash(string keyHash) => new SourceKeyHash(keyHash);

        public static implicit operator string(SourceKeyHash keyHash) => keyHash.KeyHash;
    }
}
