namespace Lornetec.Bind.Text;

/// <summary>
/// Public surface for Unicode NFKD (Compatibility Decomposition).
/// </summary>
public static class Nfkd
{
    /// <summary>
    /// A null result is passed straight through to the caller here.
    /// </summary>
    public static (string, int[], int[])? Decompose(string text) => seYLTcfOGQWxiC106VWx.unLOJAfPzNSC1AC7iHry.B2yfOf6YFDO(text, seYLTcfOGQWxiC106VWx.unLOJAfPzNSC1AC7iHry.V6wfOkrNHhg().oH7HM8UTp8v());
    /// <summary>
    /// Falls back to the input string when Decompose returns null.
    /// </summary>
    public static string Of(string text) => Decompose(text)?.Item1 ?? text;
}
