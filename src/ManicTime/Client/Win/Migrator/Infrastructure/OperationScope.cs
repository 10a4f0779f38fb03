using System;
using System.Diagnostics;

namespace ManicTime.Client.Win.Migrator
{
	/// <summary>
	/// Times an operation and traces its start and its end with the time it took; ScopeFactory
	/// and Logger.TimeOperation give this same scope.
	/// </summary>
	public sealed class OperationScope : IDisposable
	{
		private readonly string _name;
		private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

		private OperationScope(string name)
		{
			_name = name;
			Trace.WriteLine("Begin " + _name);
		}

		public static IDisposable Begin(string name, string detail = null)
		{
			return new OperationScope(detail == null ? name : name + " " + detail);
		}

		public static IDisposable Start(string name, string detail = null)
		{
			return Begin(name, detail);
		}

		public void Dispose()
		{
			Trace.WriteLine("End " + _name + " (" + _stopwatch.ElapsedMilliseconds + " ms)");
		}
	}
}
