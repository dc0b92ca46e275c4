namespace Lornetec.Docx.Layout.Engine;

using Lornetec.Docx.Layout;
using Lornetec.Docx.Layout.Model;

/*
 * Layout placement mechanics.
 */
internal static partial class ParagraphFrameBuilder
{
    private sealed partial class LineComposer
    {
        /// <summary>
        /// A deferred alignment-tab segment.
        /// </summary>
        private readonly record struct PendingAlignmentSegment(
            TabAlignment Alignment,
            double StopX,
            double GapStartX,
            int PortionStart,
            int LeaderIndex,
            int DecorationIndex,
            bool ClampedBeyondEdge,
            bool AlignmentTabUsedBefore);
    }
}
