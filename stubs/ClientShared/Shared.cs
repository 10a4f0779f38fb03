// Stand-in for the client's shared library: dynamic settings, string and collection helpers and
// the console progress bar.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Finkit.ManicTime.Shared
{
    /// <summary>
    /// Immutable key/value settings: Set gives a new instance and leaves this one as it was.
    /// </summary>
    public sealed class DynamicSettings
    {
        internal DynamicSettings(IDictionary<string, object> values)
        {
            Values = new Dictionary<string, object>(values);
        }

        internal IReadOnlyDictionary<string, object> Values { get; }

        public DynamicSettings Set(string key, object value)
        {
            var values = Values.ToDictionary(x => x.Key, x => x.Value);
            values[key] = value;
            return new DynamicSettings(values);
        }
    }

    public static class SettingsUpdater
    {
        public static DynamicSettings Set(DynamicSettings settings, string key, object value) => settings.Set(key, value);
    }

    public static class StringUtilities
    {
        public static bool CompareIgnoringCase(string first, string second) => string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
    }

    public static class CollectionExtensions
    {
        /// <summary>
        /// Joins the values with commas; a value holding a comma, a quote or a line break is quoted.
        /// </summary>
        public static string WriteToCsvLine(this IEnumerable<string> values)
        {
            return string.Join(",", values.Select(x => x != null && x.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + x.Replace("\"", "\"\"") + "\"" : x));
        }

        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> entries)
        {
            foreach (var entry in entries)
            {
                dictionary.Add(entry.Key, entry.Value);
            }
        }
    }

    /// <summary>
    /// Draws the progress on one console line, which the next message leaves for a new one.
    /// </summary>
    public static class TextProgressBar
    {
        private const int Width = 50;
        private static bool _onProgressLine;

        public static void OutputProgressSymbol(int percent)
        {
            var filled = Math.Max(0, Math.Min(100, percent)) * Width / 100;
            Console.Write("\r[" + new string('#', filled) + new string(' ', Width - filled) + "] " + percent + "%");
            _onProgressLine = true;
        }

        public static void WriteToConsoleOnNewLine(string text)
        {
            if (_onProgressLine)
            {
                Console.WriteLine();
                _onProgressLine = false;
            }
            Console.WriteLine(text);
        }
    }
}
