/// <summary>
/// Gives the program's hidden strings by their id; this build holds none of them, so each id
/// comes back as its own text.
/// </summary>
internal static class StringTable
{
	public static string Get(int id)
	{
		return id.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}
}
