// Stand-in for the client's shared library: enumerable, dictionary, string and type helpers and
// the error reporter.
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class EnumerableHelper
    {
        public static void Each<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Reads the source lazily, one batch of up to size items at a time; the last may be
        /// shorter.
        /// </summary>
        public static IEnumerable<T[]> Batch<T>(IEnumerable<T> source, int size)
        {
            var batch = new List<T>(size);
            foreach (var item in source)
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    yield return batch.ToArray();
                    batch.Clear();
                }
            }
            if (batch.Count > 0)
            {
                yield return batch.ToArray();
            }
        }
    }

    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default(TValue);
        }
    }

    public static class StringHelperExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        public static string Format(this string format, params object[] args) => string.Format(format, args);
    }

    public static class TypeExtensions
    {
        /// <summary>
        /// The type's full name and its assembly's simple name, which Type.GetType can load.
        /// </summary>
        public static string ToShortString(this Type type) => type.FullName + ", " + type.Assembly.GetName().Name;
    }

    /// <summary>
    /// Writes the exception's message to the console on a line of its own.
    /// </summary>
    public static class ErrorReporter
    {
        public static void Report(Exception exception)
        {
            TextProgressBar.WriteToConsoleOnNewLine(exception.Message);
        }
    }
}
