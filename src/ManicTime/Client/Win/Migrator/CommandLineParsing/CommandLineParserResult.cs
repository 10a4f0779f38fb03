using System.Linq;

namespace ManicTime.Client.Win.Migrator.CommandLineParsing
{
	/// <summary>
	/// The parsed command line: its first argument is the action, such as help or migrate.
	/// </summary>
	public class CommandLineParserResult
	{
		public string Action { get; }

		public CommandLineParserResult(string action)
		{
			Action = action;
		}

		public static CommandLineParserResult Parse(string[] args)
		{
			return new CommandLineParserResult(args.FirstOrDefault());
		}
	}
}
