using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Locates the paragraphs that share one <c>w:framePr</c> binding — the unit a frame is
/// split and laid out in.
/// </summary>
/// <remarks>
/// Adjacent paragraphs with equal frame properties render as one frame. A change of frame
/// properties needs no boundary of its own, because a frame is produced per run and the next
/// one starts the new frame where this one ends.
/// </remarks>
internal static class TextFrameRun
{
    /// <summary>
    /// The index of the last paragraph sharing <paramref name="blocks"/>[<paramref name="start"/>]'s
    /// frame — that paragraph's own index when the next one carries a different framePr.
    /// </summary>
    public static int End(IReadOnlyList<DocumentBlock> blocks, int start)
    {
        // The start block must be a paragraph; any other block type throws here.
        var frame = ((ParagraphModel)blocks[start]).Properties.TextFrame;

        var index = start;
        // A table, a paragraph without a frame, or one with unequal frame properties ends the run,
        // since equality is by value.
        while (index + 1 < blocks.Count
            && blocks[index + 1] is ParagraphModel { Properties.TextFrame: { } member }
            && member.Equals(frame))
        {
            index++;
        }
        return index;
    }
}
