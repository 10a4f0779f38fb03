using System.Collections.Generic;
using System.Data.SqlServerCe;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Infrastructure.Db.Sql
{
    /// <summary>
    /// The program's one set of JSON settings, under the name the source reader uses.
    /// </summary>
    public static class SqlDb
    {
        public static JsonSerializerSettings JsonSettings => JsonSettingsProvider.GetSettings();
    }

    /// <summary>
    /// Rows and values of the old database under the names one part of the source reader uses; each
    /// is the reader's query or converter of the same kind.
    /// </summary>
    public static class DbRowExtensions
    {
        public static IEnumerable<object[]> ReadRows(this SqlCeConnection connection, string sql) => connection.Query(sql);

        public static int ToIntFromDb(this object value) => value.ToInt();

        public static string ToStringFromDb(this object value) => value.ToStringOrNull();

        public static T ToValueFromDb<T>(this object value) => value.ToValue<T>();
    }
}
