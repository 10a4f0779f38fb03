using System.Text;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;

namespace ManicTime.Client.Win.Migrator.Extensions
{
    public static class ObjectExtensions
    {
        public static string AsString(this object value) => value.ToStringOrNull();

        /// <summary>
        /// Bytes are decoded as UTF-8; text and NULL are taken as AsString takes them.
        /// </summary>
        public static string AsUtf8String(this object value) => value is byte[] bytes ? Encoding.UTF8.GetString(bytes) : value.AsString();
    }
}
