using System.Collections.Generic;
using Lornetec.Docx.ChangeList.Models.Comments;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.Common.Settings;

namespace Lornetec.Docx.ChangeList.Models;

/// <summary>
/// Every member is required and init-only, so an instance is complete once built and not reassigned
/// afterwards.
/// </summary>
[System.Serializable]
internal sealed class ComparisonData
{
    /// <summary>
    /// Gets the collection of tokens for the current comparison.
    /// </summary>
    public required TokensByPart TokensByPart { get; init; }

    /// <summary>
    /// Gets the collection of document operations, organized by <see cref="DocPart"/>.
    /// <para>
    /// Also where clause information is stored for better UI display.
    /// </para>
    /// </summary>
    public required IReadOnlyList<OperationWithPart> Operations { get; init; }

    /// <summary>
    /// Gets the collection of comments
    /// </summary>
    public required IReadOnlyList<CommentDetails> Comments { get; init; }

    /// <summary>
    /// Gets the collection of markup scheme, which depends on a comparison settings (which should only be used for the MarkupScheme API related method)
    /// </summary>
    public required RedlineSettings InlineMarkupScheme { get; init; }

    /// <summary>
    /// Gets per-paragraph numbering source for firstANumber="1" paragraphs in the comparison.
    /// AnchorTokenIds allow O(1) lookup per operation; ReviseDocumentId drives part comparison.
    /// </summary>
    public required IReadOnlyList<ParagraphNumberingInfo> ParagraphNumberings { get; init; }

    /// <summary>
    /// Gets the source (original-document) provenance recorded while building this comparison's tokens.
    /// Internal only — not part of any <c>ChangeListApi</c> model.
    /// </summary>
    public required Provenance.TokenProvenance Provenance { get; init; }
}
