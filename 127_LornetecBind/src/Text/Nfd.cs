namespace Lornetec.Bind.Text;

/// <summary>
/// Public surface for Unicode NFD (Canonical Decomposition).
/// </summary>
public static class Nfd
{
    /// <summary>
    /// Returns the input string unchanged when the decomposition call yields null.
    /// </summary>
    public static string Of(string text) => seYLTcfOGQWxiC106VWx.unLOJAfPzNSC1AC7iHry.B2yfOf6YFDO(text, seYLTcfOGQWxiC106VWx.unLOJAfPzNSC1AC7iHry.V6wfOkrNHhg().rx2HMDYTEwl())?.Item1 ?? text;
}
