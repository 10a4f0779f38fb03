/// <summary>
/// Base of what the migration service takes as its context; the container gives it a
/// ProtectedSettingsCipher.
/// </summary>
internal abstract class MigrationContext
{
}
