using System.IO;

namespace ManicTime.Client.Win.Migrator
{
	/// <summary>
	/// A downloaded file is marked by its Zone.Identifier stream; removing the stream unblocks it.
	/// </summary>
	public static class AssemblyFileUnblocker
	{
		public static bool IsBlocked(string fileName)
		{
			return File.Exists(GetZoneIdentifier(fileName));
		}

		public static void Unblock(string fileName)
		{
			File.Delete(GetZoneIdentifier(fileName));
		}

		private static string GetZoneIdentifier(string fileName)
		{
			return fileName + ":Zone.Identifier";
		}
	}
}
