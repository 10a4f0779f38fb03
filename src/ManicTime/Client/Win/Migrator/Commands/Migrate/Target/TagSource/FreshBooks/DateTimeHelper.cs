using System;
using System.Globalization;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    /// <summary>
    /// Dates as the FreshBooks documents write them in their index: day only, with no colon.
    /// </summary>
    public static class DateTimeHelper
    {
        private const string Format = "yyyy-MM-dd";

        public static DateTime ParseExact(string value)
        {
            return DateTime.ParseExact(value, Format, CultureInfo.InvariantCulture);
        }

        public static string ToTargetString(DateTime date)
        {
            return date.ToString(Format, CultureInfo.InvariantCulture);
        }
    }
}
