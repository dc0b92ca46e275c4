namespace Lornetec.Bind.Engine.Views.Numbering;

/// <summary>
/// One piece of a parsed pattern: either literal <paramref name="Text"/>, or a
/// token named <paramref name="TokenId"/> with an optional <paramref name="Arg"/>.
/// </summary>
internal sealed record TemplateSegment(string? Text, string? TokenId = null, string? Arg = null)
{
    /// <summary>Whether this segment is literal text rather than a token.</summary>
    public bool IsText => Text != null;
}
