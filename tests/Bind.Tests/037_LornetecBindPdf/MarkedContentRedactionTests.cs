/*
 * Checks that PageRedactor, rewriting a hand-built one-page PDF, strips the replacement text only
 * from the marked-content span that lies under a redaction rect, even when an earlier span with an
 * /MCID carries the same /ActualText. It also checks that the rewrite does not flag the result as
 * unsafe.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Lornetec.Bind.Pdf;
using Lornetec.Bind.Text;
using UglyToad.PdfPig;
using Xunit;

namespace Lornetec.Bind.Tests
{
    /// <summary>Replacement text on marked-content spans that a redaction rect touches.</summary>
    public class MarkedContentRedactionTests
    {
        /// <summary>A one-page PDF whose content stream is <paramref name="content"/>.</summary>
        private static byte[] Pdf(string content)
        {
            // Objects are numbered 1 to 4 in array order, so the catalog, page tree, page and
            // content stream refer to each other as 1 0 R to 4 0 R.
            string[] objects =
            [
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << >> >>",
                $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
            ];
            var pdf = new StringBuilder("%PDF-1.7\n");
            var offsets = new int[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                // Each object's offset is recorded before it is appended. This matches the file's
                // byte offsets only because the whole file is ASCII, which also keeps /Length, a
                // character count, equal to the stream's byte length.
                offsets[i] = pdf.Length;
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            // The cross-reference table lists the free entry 0, then one in-use entry per object
            // with its offset padded to ten digits, in object order.
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        [Fact]
        public void SpanWithoutMcid_AfterOneWithTheSameActualText_LosesItsActualTextUnderTheRect()
        {
            // The first figure, with an /MCID, lies far from the rect; the second, without one, under it.
            var original = Pdf("/Figure <</MCID 0 /ActualText (Signature)>> BDC 72 400 100 15 re f EMC\n" +
                               "/Figure <</ActualText (Signature)>> BDC 72 700 100 15 re f EMC");
            // The rect spans x 60 to 190 and y 690 to 725. That covers the second figure's fill,
            // 72 to 172 by 700 to 715, but not the first one at y 400.
            var plan = new RedactionPlan("original", [new PageRedaction(1, [Quad.FromRect(60, 690, 130, 35)], [], false)], [],
                new PageOpsPlan([]), new CleaningPlan(false, false, false, false, false, false), "1");
            using var output = new MemoryStream();

            var report = new PageRedactor(PageRedactor.DefaultSteps).Rewrite(new MemoryStream(original), plan, output,
                new Progress<(int, int)>(), default);

            Assert.False(report.Unsafe);
            using var doc = PdfDocument.Open(output.ToArray());
            var spans = doc.GetPage(1).GetMarkedContents();
            // The first span keeps its MCID 0 and its ActualText. The span without an /MCID reads
            // back with identifier -1 and no ActualText.
            Assert.Equal(new[] { (0, "Signature"), (-1, (string?)null) },
                spans.Select(s => (s.MarkedContentIdentifier, s.ActualText)));
        }
    }
}
