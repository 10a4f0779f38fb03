// Stand-in for the client's shared library: the string, exception and trace helpers of its common
// part.
using System;
using System.Linq;

namespace Finkit.ManicTime.Common.Helpers
{
    public static class StringExtensions
    {
        public static bool IsEqual(string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// The messages of the exception and of each inner exception, joined in order.
        /// </summary>
        public static string GetCombinedMessage(Exception exception)
        {
            var messages = Enumerable.Empty<string>();
            for (var current = exception; current != null; current = current.InnerException)
            {
                messages = messages.Append(current.Message);
            }
            return string.Join(" ", messages);
        }
    }

    public static class Tracer
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
