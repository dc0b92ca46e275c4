namespace Lornetec.Bind.Text;

/// <summary>
/// A pattern compiled to a JavaScript regular expression body, with its case flag and any compile error.
/// </summary>
public sealed record CompiledPattern(string? JsRegex, bool MatchCase, string? Error)
{
    /// <summary>True when the pattern compiled without error.</summary>
    public bool Ok => Error is null;
}
