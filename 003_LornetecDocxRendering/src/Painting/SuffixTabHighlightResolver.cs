/*
 * Finds numbered paragraphs whose label is followed by a highlighted tab, and records how far each
 * label's highlight should stretch to the right. Collect walks a block tree through tables,
 * headers, footers and footnotes, passing along one list that is created only on the first match,
 * so it stays null when nothing is found. RightFor then looks up a run by reference in that list.
 */
using System.Collections.Generic;
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Rendering.Painting
{
    internal static class SuffixTabHighlightResolver
    {
        public static List<(RunFrame Run, float Right)>? Collect(BlockFrame block, List<(RunFrame Run, float Right)>? found)
        {
            switch (block)
            {
                // Applies only to a paragraph's first fragment, and only when its inlines start
                // with non-empty numbering-label text followed directly by a tab with a highlight
                // color.
                case ParagraphFrame { IsFirstFragment: true, ParagraphLines: { Count: > 0 } lines } paragraph
                    when lines[0] is LineFrame firstLine && FirstPositiveRun(paragraph.Paragraph) is (_, var color):
                {
                    var runs = firstLine.Runs;
                    int labelStart = -1, labelEnd = -1;
                    for (int i = 0; i < runs.Count; i++)
                    {
                        if (runs[i].Text.Length == 0) { continue; }
                        // A matching run counts only if it starts within 0.5 of the previous
                        // matching run's right edge. labelStart ends on the last such run, and
                        // labelEnd on the first non-empty run that breaks the chain.
                        bool adjacent = labelStart < 0 ||
                            runs[i].Bounds.X <= runs[labelStart].Bounds.X + runs[labelStart].Bounds.Width + 0.5;
                        if (runs[i].Style.HighlightColor == color && adjacent)
                        {
                            labelStart = i;
                            continue;
                        }
                        labelEnd = i; break;
                    }
                    // For example, a label run at X 10 with width 20 and a next run at X 50 gives
                    // Right 50, while a next run at X 30 leaves no gap and adds nothing.
                    if (labelStart >= 0 && labelEnd >= 0 &&
                        runs[labelEnd].Bounds.X > runs[labelStart].Bounds.X + runs[labelStart].Bounds.Width)
                    {
                        (found ??= new List<(RunFrame, float)>()).Add((runs[labelStart], (float)runs[labelEnd].Bounds.X));
                    }
                    break;
                }
                case TableFrame table:
                    foreach (var row in table.Rows) { foreach (var cell in row.Cells) { foreach (var inner in cell.Blocks) { found = Collect(inner, found); } } }
                    break;
                case HeaderFrame header:
                    foreach (var inner in header.Content) { found = Collect(inner, found); }
                    break;
                case FooterFrame footer:
                    foreach (var inner in footer.Content) { found = Collect(inner, found); }
                    break;
                case FootnoteAreaFrame footnotes:
                    foreach (var note in footnotes.Notes) { foreach (var inner in note.Blocks) { found = Collect(inner, found); } }
                    break;
            }
            return found;
        }
        private static (int Positive, ColorRgb Color)? FirstPositiveRun(ParagraphModel paragraph)
        {
            int positive = 0;
            foreach (Inline inline in paragraph.Inlines)
            {
                // Empty label runs are skipped without counting. Any other inline ends the scan,
                // so only a highlighted tab directly after the label gives a result.
                if (inline is TextRun { IsNumberingLabel: true } label)
                {
                    if (label.Text.Length > 0) { positive++; }
                    continue;
                }
                if (inline is Tab { RunProperties.HighlightColor: ColorRgb shading } && positive > 0)
                { return (positive, shading); }
                return null;
            }
            return null;
        }
        public static float? RightFor(List<(RunFrame Run, float Right)>? extensions, RunFrame run)
        {
            if (extensions is null) { return null; }
            foreach (var (frame, right) in extensions)
            { if (ReferenceEquals(frame, run)) { return right; } }
            return null;
        }
    }
}
