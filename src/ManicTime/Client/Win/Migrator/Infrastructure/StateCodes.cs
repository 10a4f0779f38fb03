/// <summary>
/// Gives the program's hidden numbers by their id; this build holds none of them, so each id
/// comes back as itself.
/// </summary>
internal static class StateCodes
{
	public static int GetCode(int id)
	{
		return id;
	}

	public static int GetScale(int id)
	{
		return id;
	}
}
