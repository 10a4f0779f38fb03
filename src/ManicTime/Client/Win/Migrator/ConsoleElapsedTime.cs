/*
 * Prints a time span as hours, minutes and seconds, e.g. 01:05:09.
 */
using System;

namespace ManicTime.Client.Win.Migrator
{
	public static class ConsoleElapsedTime
	{
		public static void Write(Func<TimeSpan> elapsed)
		{
			Console.WriteLine($"\r\n Elapsed time {elapsed():hh\\:mm\\:ss}.");
		}
	}
}
