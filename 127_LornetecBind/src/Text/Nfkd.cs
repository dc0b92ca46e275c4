namespace Lornetec.Bind.Text;

/// <summary>
/// Public surface for Unicode NFKD (Compatibility Decomposition).
/// </summary>
public static class Nfkd
{
    /// <summary>
    /// A null result is passed straight through to the caller here.
    /// </summary>
    public static (string, int[], int[])? Decompose(string text) => Normalization.Decompose(text, Normalization.Tables.Compatibility);
    /// <summary>
    /// Falls back to the input string when Decompose returns null.
    /// </summary>
    public static string Of(string text) => Decompose(text)?.Item1 ?? text;
}
