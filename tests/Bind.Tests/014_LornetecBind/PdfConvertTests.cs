/*
 * Exercises the conversion layer on PDFs created by TextPdf.ToPdf in a temporary directory, which
 * each test deletes in finally. Converter.Run takes a conversion kind, an input format, the input
 * path and a work directory. PdfFiles.Join concatenates PDFs and reports each part's page count,
 * and the tests check the joined output by reopening it with PdfPig. OfficePdf.HtmlToPdf must fail
 * its licence check before writing any output.
 */
using System.IO;
using System.Threading;
using Lornetec.Bind.Conversion;
using UglyToad.PdfPig;
using Xunit;

namespace Lornetec.Bind.Tests
{
    public class PdfConvertTests
    {
        private static string MakePdf(string dir, string name, string text)
        {
            var path = Path.Combine(dir, name);
            TextPdf.ToPdf(text, path, dir, CancellationToken.None);
            return path;
        }

        [Fact]
        public void ConvertPdf_PassesAnUnencryptedPdfThrough_WithNoOutputToShow()
        {
            var dir = Directory.CreateTempSubdirectory("bind014").FullName;
            try
            {
                var input = MakePdf(dir, "in.pdf", "plain");

                // For a PDF input of the "convert.pdf" kind the result has no Pdf to show and no
                // warnings, and the input stays a one-page PDF.
                var result = Converter.Run("convert.pdf", "pdf", input, Path.Combine(dir, "work"), CancellationToken.None);

                Assert.Null(result.Pdf);
                Assert.Empty(result.Warnings);
                Assert.Equal(1, PdfFiles.PageCount(input));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Run_RefusesAFormatThatDoesNotBelongToTheKind()
        {
            var dir = Directory.CreateTempSubdirectory("bind014").FullName;
            try
            {
                var input = MakePdf(dir, "in.pdf", "plain");
                var e = Assert.Throws<ConvertException>(() =>
                    Converter.Run("convert.text", "pdf", input, Path.Combine(dir, "work"), CancellationToken.None));
                // "pdf" is not a format of the "convert.text" kind, so Run throws ConvertException
                // with ErrorKey "unsupported".
                Assert.Equal("unsupported", e.ErrorKey);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Join_PutsThePartsInOrder_AndReturnsEachPartsPageCount()
        {
            var dir = Directory.CreateTempSubdirectory("bind014").FullName;
            try
            {
                var one = MakePdf(dir, "one.pdf", "alpha");
                // Seventy lines of text overflow one page, so this part renders as two pages.
                var two = MakePdf(dir, "two.pdf", string.Join("\n", System.Linq.Enumerable.Range(1, 70)));
                var output = Path.Combine(dir, "joined.pdf");

                var counts = PdfFiles.Join(new[] { one, two }, output);

                // Counts are per part and in input order, 1 and 2, which makes 3 pages in the
                // joined file.
                Assert.Equal(new[] { 1, 2 }, counts);
                using var pdf = PdfDocument.Open(output);
                Assert.Equal(3, pdf.NumberOfPages);
                // The first page holds "alpha", which shows the first part was placed first.
                Assert.Contains("alpha", pdf.GetPage(1).Text);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void HtmlToPdf_WithoutTheAsposeLicence_FailsBeforeWritingAnything()
        {
            var dir = Directory.CreateTempSubdirectory("bind014").FullName;
            try
            {
                var output = Path.Combine(dir, "mail.pdf");

                // The licence resources are not shipped with this build, and the check stays in force.
                Assert.Throws<Lornetec.ThirdParty.License.LicenseException>(() =>
                    OfficePdf.HtmlToPdf("<p>Hello</p>", output, CancellationToken.None));
                // The failure leaves no output file behind.
                Assert.False(File.Exists(output));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
