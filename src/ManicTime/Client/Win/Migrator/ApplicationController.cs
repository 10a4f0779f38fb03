using System;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Common.Helpers;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.CommandLineParsing;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Infrastructure;

namespace ManicTime.Client.Win.Migrator
{
	public class ApplicationController
	{
		private readonly StartupServiceController _startupServiceController;
		private readonly CommandLineParserResult _commandLineParserResult;
		private readonly IStartupServiceRegistry _startupServiceRegistry;
		public ApplicationController(StartupServiceController startupServiceController, CommandLineParserResult commandLineParserResult, IStartupServiceRegistry startupServiceRegistry)
		{
			_startupServiceController = startupServiceController;
			_commandLineParserResult = commandLineParserResult;
			_startupServiceRegistry = startupServiceRegistry;
		}
		/// <summary>
		/// Builds the container from the program's and the shared library's modules and runs the
		/// controller that it resolves for the parsed command line.
		/// </summary>
		public static Task<int> Run(string[] args, CancellationToken cancellationToken)
		{
			var serviceLocator = new ApplicationConfigurator()
				.WithAssembly(typeof(ApplicationController).Assembly)
				.WithAssembly(typeof(StartupServiceController).Assembly)
				.WithInstance(CommandLineParserResult.Parse(args))
				.Configure();
			return serviceLocator.Resolve<ApplicationController>().RunAsync(cancellationToken);
		}
		/// <summary>
		/// Returns 0 only when the help or migrate action is given and every registered service
		/// starts successfully; any other action logs it and returns 1 without starting anything.
		/// </summary>
		public async Task<int> RunAsync(CancellationToken cancellationToken)
		{
			if (StringExtensions.IsEqual(_commandLineParserResult.Action, Constants.Help))
			{
				// Help runs with every registered startup service disabled, so the start below has
				// nothing to run.
				_startupServiceRegistry.DisableAll();
			}
			else if (StringExtensions.IsEqual(_commandLineParserResult.Action, Constants.Migrate))
			{
				_startupServiceRegistry.AddMigrateCommandStartupServices();
			}
			else
			{
				Tracer.Error(string.Concat(Constants.UnknownAction, _commandLineParserResult.Action));
				return 1;
			}

			try
			{
				StartupServiceStartResult startupServiceStartResult = await _startupServiceController.StartAsync(cancellationToken).ConfigureAwait(false);
				return (startupServiceStartResult == StartupServiceStartResult.Success) ? 0 : 1;
			}
			finally
			{
				// Stop runs even when start throws or fails; a stop exception is logged, not
				// rethrown, so it cannot replace the start result or exception.
				try
				{
					await _startupServiceController.StopAsync(cancellationToken).ConfigureAwait(false);
				}
				catch (Exception exception)
				{
					Tracer.Error(ExceptionExtensions.GetCombinedMessage(exception));
				}
			}
		}
	}
}
