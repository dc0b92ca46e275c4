/*
 * Exception for a redaction plan that cannot be applied, holding the failing mark ids and a reason
 * per mark.
 */
namespace Lornetec.Bind.Engine.Redaction;

/// <summary>
/// The message lists only the entries of why, each formatted as "id (reason)".
/// </summary>
internal sealed class RedactionPlanException(
    IReadOnlyList<string> markIds,
    IReadOnlyDictionary<string, string> why) :
    InvalidOperationException("The redaction plan could not be applied.\nThe following marks could not be redacted: " 
                              + string.Join(", ", why.Select(w => $"{w.Key} ({w.Value})")))
{
    /// <summary>The marks (mark-ids) that could not be redacted.</summary>
    public IReadOnlyList<string> MarkIds { get; } = markIds;

    /// <summary>Mark-id → reason.</summary>
    public IReadOnlyDictionary<string, string> Why { get; } = why;
}
