using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Shared.Serilog;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
	public static class Logger
	{
		public static void Info(string format, params object[] args)
		{
			Trace.TraceInformation(format, args);
		}

		/// <summary>
		/// Times the calling member in an OperationScope named by the source, the member and the
		/// property given, if any.
		/// </summary>
		public static IDisposable TimeOperation(LogSource source, string propertyName = null, object propertyValue = null, [CallerMemberName] string operationName = null)
		{
			return OperationScope.Begin(source + "." + operationName, propertyName == null ? null : propertyName + "=" + propertyValue);
		}
	}
}
