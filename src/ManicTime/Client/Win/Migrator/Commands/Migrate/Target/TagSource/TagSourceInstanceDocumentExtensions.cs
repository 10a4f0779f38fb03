using System;
using System.Security.Cryptography;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    /// <summary>
    /// Per plug-in steps of TagSourceHelper; a null result drops the instance from the migration.
    /// </summary>
    internal static class TagSourceInstanceDocumentExtensions
    {
        /// <summary>
        /// The old settings keep the API key encrypted by TripleDesCipher; the new ones keep it
        /// protected for the current user by ProtectedSettingsCipher. A key that does not decrypt
        /// drops the instance.
        /// </summary>
        public static SourceTagSourceInstanceDocument CreateTagSourceInstanceDocumentWithMigratedApiKey(
            this SourceTagSourceInstanceDocument document,
            MigrationInfo migrationInfo)
        {
            var settings = JObject.Parse(document.Settings);
            var apiKey = (string) settings["ApiKey"];

            if (apiKey != null)
            {
                try
                {
                    settings["ApiKey"] = new ProtectedSettingsCipher().Protect(TripleDesCipher.Decrypt(apiKey));
                }
                catch (CryptographicException)
                {
                    return null;
                }
            }

            document.Settings = settings.ToString(Formatting.None);
            return document;
        }

        /// <summary>
        /// What account information the new plug-in needs, and where the old database keeps it, is
        /// not known here.
        /// </summary>
        public static SourceTagSourceInstanceDocument CreateTagSourceInstanceDocumentWithExtendedAccountInfo(
            this SourceTagSourceInstanceDocument document,
            SourceDatabaseReader sourceDatabaseReader,
            CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }
    }
}
