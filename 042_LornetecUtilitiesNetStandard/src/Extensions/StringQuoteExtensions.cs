namespace Lornetec.Utilities.NetStandard.Extensions;

public static class StringQuoteExtensions
{
    /// <summary>Wraps the value in double quotes, e.g. a path for a command line or an attribute value.</summary>
    public static string Enquote(this string value) => "\"" + value + "\"";
}
