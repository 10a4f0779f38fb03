using System;
using System.Globalization;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Values read from the old database as the reader's parts take them. The database gives back
    /// long, double, string, byte[], DateTime and DBNull; every converter here goes through ToType.
    /// </summary>
    public static class Conversion
    {
        /// <summary>
        /// Null and DBNull become null, or the default of a value type; a value of the wanted type
        /// is kept; any other value is converted with the invariant culture.
        /// </summary>
        public static object ToType(this object value, Type type)
        {
            if (value == null || value is DBNull)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
            {
                return value;
            }

            return target.IsEnum
                ? Enum.ToObject(target, value)
                : Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        public static T ToValue<T>(this object value, T defaultValue = default)
        {
            return value == null || value is DBNull ? defaultValue : (T)value.ToType(typeof(T));
        }

        public static int ToInt(this object value) => value.ToValue<int>();

        public static int? ToNullableInt(this object value) => value.ToValue<int?>();

        public static string ToStringOrNull(this object value) => value.ToValue<string>();

        public static DateTime ToDateTime(this object value) => value.ToValue<DateTime>();

        public static string ToString(object value) => value.ToStringOrNull();
    }

    public static class ValueConverter
    {
        public static long Convert(object value) => value.ToValue<long>();
    }

    public static class NullableConverter
    {
        public static long? Convert(object value, long? defaultValue) => value.ToValue(defaultValue);
    }

    public static class NullableColumn
    {
        public static long? Convert(object value) => NullableConverter.Convert(value, null);
    }

    public static class DateTimeConverter
    {
        public static DateTime Convert(object value) => value.ToDateTime();
    }
}
