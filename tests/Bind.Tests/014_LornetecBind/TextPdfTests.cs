/*
 * Checks the plain-text-to-PDF conversion in TextPdf. The file entry point must lay out every word
 * of the non-empty lines in order on one page, and its last progress report must be
 * ConvertProgress.Total. The string entry point must wrap an over-long line and spill onto a
 * second page. An already-cancelled token must stop it with an OperationCanceledException. Each
 * test uses its own temporary directory, also passed to TextPdf as its working directory, and
 * deletes it recursively afterwards.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Lornetec.Bind.Conversion;
using UglyToad.PdfPig;
using Xunit;

namespace Lornetec.Bind.Tests
{
    public class TextPdfTests
    {
        [Fact]
        public void FileToPdf_WritesTheLinesInOrder_AndReportsProgressToTheEnd()
        {
            var dir = Directory.CreateTempSubdirectory("bind014").FullName;
            try
            {
                var input = Path.Combine(dir, "note.txt");
                var output = Path.Combine(dir, "note.pdf");
                // Mixes CRLF and LF endings with an empty second line and a tab, so the expected
                // words show that the blank line adds no words and that the tab separates "Third"
                // from "line".
                File.WriteAllText(input, "First line\r\n\r\nThird\tline\n");
                // Collects each value passed to the progress callback; only the last one is
                // checked.
                var reports = new System.Collections.Generic.List<int>();

                TextPdf.FileToPdf(input, output, dir, CancellationToken.None, new ConvertProgress((v, _) => reports.Add(v)));

                using var pdf = PdfDocument.Open(output);
                Assert.Equal(1, pdf.NumberOfPages);
                var words = pdf.GetPage(1).GetWords().Select(w => w.Text).ToArray();
                Assert.Equal(new[] { "First", "line", "Third", "line" }, words);
                Assert.Equal(ConvertProgress.Total, reports.Last());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ToPdf_WrapsLongLines_AndStartsANewPageWhenOneIsFull()
        {
            var dir = Directory.CreateTempSubdirectory("bind014").FullName;
            try
            {
                var output = Path.Combine(dir, "long.pdf");
                // 70 numbered lines: more than one A4 page of 12 pt lines inside one-inch margins.
                var text = string.Join("\n", Enumerable.Range(1, 70).Select(i => $"L{i}"))
                           + "\n" + new string('x', 100);

                // Unlike FileToPdf, this call passes no progress reporter, so only the layout is
                // checked.
                TextPdf.ToPdf(text, output, dir, CancellationToken.None);

                using var pdf = PdfDocument.Open(output);
                Assert.Equal(2, pdf.NumberOfPages);
                var first = pdf.GetPage(1).GetWords().Select(w => w.Text).ToList();
                var second = pdf.GetPage(2).GetWords().Select(w => w.Text).ToList();
                Assert.Equal("L1", first[0]);
                // L1 opening page one while L70 sits on page two shows that lines keep their order
                // across the page break.
                Assert.DoesNotContain("L70", first);
                Assert.Contains("L70", second);
                // The 100-character line breaks at the page's column limit.
                var xs = second.Where(w => w.All(c => c == 'x')).ToList();
                // Two all-x words totalling 100 characters mean the long line was split in two,
                // not truncated.
                Assert.Equal(2, xs.Count);
                Assert.Equal(100, xs.Sum(w => w.Length));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ToPdf_StopsWhenCancelled()
        {
            var dir = Directory.CreateTempSubdirectory("bind014").FullName;
            try
            {
                // ThrowsAny also accepts subclasses such as TaskCanceledException, so the test
                // does not depend on which one ToPdf throws.
                Assert.ThrowsAny<System.OperationCanceledException>(() =>
                    TextPdf.ToPdf("text", Path.Combine(dir, "x.pdf"), dir, new CancellationToken(true)));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
