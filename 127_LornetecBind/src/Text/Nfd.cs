namespace Lornetec.Bind.Text;

/// <summary>
/// Public surface for Unicode NFD (Canonical Decomposition).
/// </summary>
public static class Nfd
{
    /// <summary>
    /// Returns the input string unchanged when the decomposition call yields null.
    /// </summary>
    public static string Of(string text) => Normalization.Decompose(text, Normalization.Tables.Canonical)?.Item1 ?? text;
}
