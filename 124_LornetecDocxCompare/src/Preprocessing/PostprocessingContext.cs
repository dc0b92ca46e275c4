/*
 * Bundles the combined revision document with the TOC anchor remaps that postprocessing uses to
 * rename bookmarkStart names.
 */
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;

namespace Lornetec.Docx.Compare.Preprocessing;

internal class PostprocessingContext
{
    public required DocxDocument RevisionDocument { get; init; }
    public required IReadOnlyCollection<BookmarkAnchorAligner.AnchorRemapResult> TocAnchorRemap { get; init; }
}
