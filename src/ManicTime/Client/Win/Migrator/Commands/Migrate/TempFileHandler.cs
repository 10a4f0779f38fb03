using System.IO;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// Gives the name under which a file is written while the migration runs, so that it never
    /// replaces the file of the same name in the old data folder.
    /// </summary>
    public class TempFileHandler
    {
        public string GetFileName(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName) + ".migrated" + Path.GetExtension(fileName);
        }
    }
}
