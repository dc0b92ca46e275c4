/*
 * Small value records carry a field's cached text with a reliability flag, an evaluated value with
 * its suffix and optional branch span, and lock and dirty flags.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

internal readonly record struct CachedFieldResult(
    string Text,
    bool IsReliable)
{
    public static CachedFieldResult None { get; } = new(
        string.Empty,
        IsReliable: false);
}

internal readonly record struct FieldValue(
    string Text,
    string Suffix,
    bool Computed)
{
    public string LiveFallback { get; init; } = string.Empty;

    public int BranchStart { get; init; } = -1;
    public int BranchEnd { get; init; } = -1;
    /// <summary>
    /// A span counts only when the start is non-negative and the end lies strictly past it, so the
    /// default of -1 for both means no span.
    /// </summary>
    public bool HasBranchSpan => BranchStart >= 0 && BranchEnd > BranchStart;
}

internal readonly record struct FieldFlags(bool Locked, bool Dirty);
