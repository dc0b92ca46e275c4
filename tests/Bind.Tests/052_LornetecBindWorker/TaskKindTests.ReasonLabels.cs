/*
 * The assemble.bundle task is run on one prepared source page carrying a single redaction with the
 * reason "Privileged" and reason labels switched on. The test relies on Write, Run and Completed
 * from the other part of this partial class. It then checks the filled paths on page 1 of the
 * bundle: one black box at the redaction rectangle and one white label centred inside it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Text;
using UglyToad.PdfPig;
using Xunit;

namespace Lornetec.Bind.Tests
{
    public sealed partial class TaskKindTests
    {
        [Fact]
        public async Task AssembleBundle_WithReasonLabels_DrawsTheReasonInOpenSansOnTheRedactionBox()
        {
            var source = Write("s.pdf", WorkerProcessTests.Pdf("statement"));
            // A rectangle at (72, 500) that is 200 wide and 20 high gives a box from (72, 500) to
            // (272, 520), with its centre x at 172.
            var redaction = new SourceRedaction([Quad.FromRect(72, 500, 200, 20)], [], false) { Reasons = ["Privileged"] };
            var request = Write("assembly.json", VerifyJson.Bytes(new AssemblyRequest(PaperSize.A4,
                [new AssemblyEntry("e1", "Statement", new EntryContent.Prepared(source, [1], new Dictionary<int, SourceRedaction> { [1] = redaction })) { Tab = "e1" }],
                new NumberingRule(NumberingStart.FirstPage), [], null) { ReasonLabels = true }));
            var terms = Write("terms.json", VerifyJson.Bytes(new CompiledQuery([], false, false)));

            var bundle = Completed(await Run("l1", "assemble.bundle", new(), [request, terms, source]));

            using var doc = PdfDocument.Open(Assert.Single(bundle.Outputs, o => o.TempPath.EndsWith(".bundle.pdf")).TempPath);
            // The label is drawn as glyph outlines, so both shapes are found among the filled
            // paths rather than in the page text.
            var paths = doc.GetPage(1).ExperimentalAccess.Paths.Where(p => p.IsFilled).ToList();
            // The default box style: a black box, then its label as white glyph outlines (not text) centred in it.
            var box = Assert.Single(paths, p => p.FillColor!.ToRGBValues() == (0, 0, 0)).GetBoundingRectangle()!.Value;
            Assert.Equal((72, 500, 272, 520), (box.Left, box.Bottom, box.Right, box.Top));
            var label = Assert.Single(paths, p => p.FillColor!.ToRGBValues() == (1, 1, 1));
            var bounds = label.GetBoundingRectangle()!.Value;
            // The label's horizontal centre must equal the box centre, 172, to one decimal place.
            Assert.Equal(172, (bounds.Left + bounds.Right) / 2, 1);
            Assert.True(bounds.Bottom > 500 && bounds.Top < 520);
            // One subpath a glyph contour of "Privileged" in Open Sans: P 2, r 1, i 2, v 1, i 2, l 1, e 2, g 3, e 2, d 2.
            Assert.Equal(18, label.Count);
        }
    }
}
