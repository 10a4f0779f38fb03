using System;
using System.Collections.Generic;
using System.Linq;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
	/// <summary>
	/// Sums the progress of several sub-tasks into one overall percentage. Each sub-task is
	/// weighted by the share it gets when its reporter is created.
	/// </summary>
	public class ProgressReport
	{
		private int _lastPerc;
		private readonly List<ProgressItem> _subs = new List<ProgressItem>();

		public Action<long> GetReporter(long totalValue, double totalPct)
		{
			ProgressItem s = new ProgressItem();
			_subs.Add(s);

			// Progress is clamped to 0..totalValue and then scaled to this sub-task's share. For
			// example, with totalValue 200, totalPct 40 and progressValue 50, the sub-task
			// contributes 10. A sub-task with a total of zero has nothing to do and contributes its
			// whole share.
			return (progressValue) =>
			{
				s.Percent = totalValue == 0 ? totalPct : Math.Max(Math.Min(progressValue, totalValue), 0) * totalPct / totalValue;

				ReportProgress(Convert.ToInt32(_subs.Sum(x => x.Percent)));
			};
		}

		public void ReportCompleted()
		{
			ReportProgress(100);
		}

		private void ReportProgress(int progress)
		{
			// The console is written only when the rounded total changes, so repeated calls with
			// the same percentage add no output.
			if (progress != _lastPerc)
			{
				_lastPerc = progress;
				MigratorConsoleWriter.Write(new ConsoleEntry.Progress(progress));
			}
		}

		internal class ProgressItem
		{
			public double Percent { get; set; }
		}
	}
}
