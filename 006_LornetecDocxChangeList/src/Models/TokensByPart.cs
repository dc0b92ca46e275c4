using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.ChangeList.Models;

/// <summary>
/// A single reference to an underlying part of a Docx document. This reference is keyed by the part
/// it contains and gives access to the RootToken for that compiled part.
/// </summary>
internal class TokensByPart
{
    /// <summary>
    /// Each property below reads and writes these fields, so the getters and init accessors always
    /// return the exact instances that were set.
    /// </summary>
    private readonly RootToken MainDocument;
    private readonly Dictionary<HeaderId, RootToken> Headers;
    private readonly Dictionary<FooterId, RootToken> Footers;
    private readonly Dictionary<FootnoteId, RootToken> Footnotes;
    private readonly Dictionary<EndnoteId, RootToken> Endnotes;

    /// <summary>
    /// Root token for the main document part.
    /// </summary>
    public required RootToken MainDocTokens
    {
        get => MainDocument;
        init => MainDocument = value;
    }

    /// <summary>
    /// Map from a <see cref="HeaderId"/> key to its corresponding <see cref="RootToken"/>.
    /// </summary>
    public required Dictionary<HeaderId, RootToken> HeaderTokens
    {
        get => Headers;
        init => Headers = value;
    }

    /// <summary>
    /// Map from a <see cref="FooterId"/> key to its corresponding <see cref="RootToken"/>.
    /// </summary>
    public required Dictionary<FooterId, RootToken> FooterTokens
    {
        get => Footers;
        init => Footers = value;
    }

    /// <summary>
    /// Map from a <see cref="FootnoteId"/> key to its corresponding <see cref="RootToken"/>.
    /// </summary>
    public required Dictionary<FootnoteId, RootToken> FootnoteTokens
    {
        get => Footnotes;
        init => Footnotes = value;
    }

    /// <summary>
    /// Map from a <see cref="EndnoteId"/> key to its corresponding <see cref="RootToken"/>.
    /// </summary>
    public required Dictionary<EndnoteId, RootToken> EndnoteTokens
    {
        get => Endnotes;
        init => Endnotes = value;
    }

    /// <summary>
    /// Iterate over each underlying document part. For each part, provide a pair of the annotation
    /// of that part, and its corresponding <see cref="RootToken"/>.
    /// </summary>
    public IEnumerable<(PartAnnotation Annotation, RootToken Tokens)> Parts()
    {
        // The main part comes first and carries no key. After it, headers, footers, footnotes and
        // endnotes follow in that fixed group order. Within each group, entries come in the
        // dictionary's enumeration order.
        yield return (new PartAnnotation(PartType.Main, null), MainDocument);
        foreach (var (annotation, tokens) in ToPartAnnotation(Headers, PartType.Header)
            .Concat(ToPartAnnotation(Footers, PartType.Footer))
            .Concat(ToPartAnnotation(Footnotes, PartType.Footnote))
            .Concat(ToPartAnnotation(Endnotes, PartType.Endnote)))
        {
            yield return (annotation, tokens);
        }
    }

    /// <summary>
    /// The ToString of the key becomes the part's annotation key. Two ids in different groups can
    /// give the same text, so the PartType is what tells their parts apart.
    /// </summary>
    private static IEnumerable<(PartAnnotation Annotation, RootToken Tokens)> ToPartAnnotation<TId>(
        Dictionary<TId, RootToken> tokens, PartType type) where TId : notnull =>
        tokens.Select(kv => (new PartAnnotation(type, kv.Key.ToString()), kv.Value));
}
