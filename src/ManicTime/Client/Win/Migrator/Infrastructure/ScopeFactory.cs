using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
	/// <summary>
	/// The three names give the same timing scope as OperationScope.Begin.
	/// </summary>
	public static class ScopeFactory
	{
		public static IDisposable Create(string name, string detail)
		{
			return OperationScope.Begin(name, detail);
		}

		public static IDisposable Begin(string name, string detail)
		{
			return OperationScope.Begin(name, detail);
		}

		public static IDisposable BeginScope(string name, string detail)
		{
			return OperationScope.Begin(name, detail);
		}
	}
}
