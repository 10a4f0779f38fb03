/// <summary>
/// Mutable holder for two strings, exposed as First and Second.
/// </summary>
internal class StringPair
{
    public string First { get; set; }
    public string Second { get; set; }
}
