/*
 * Tests PageRotations on QPdfDoc documents built with PdfPig's writer. Apply adds a turn to a
 * page's existing rotation and reduces it modulo 360. It refuses page numbers outside the document
 * and angles that are not multiples of 90. Of makes a rotated temporary copy only when the plan
 * holds rotations, and disposing the copy removes it. Results are checked by saving through a
 * memory stream and reading the bytes back with PdfPig.
 */
using System;
using System.IO;
using System.Linq;
using Lornetec.Bind.Pdf;
using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Lornetec.Bind.Tests
{
    public class PageRotationsTests
    {
        /// <summary>A PDF whose pages show the given texts, one per page.</summary>
        private static byte[] MakePdf(params string[] texts)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (var text in texts)
            {
                var page = builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
                // Each text goes on its own A4 page in 12 pt Helvetica, one inch from the left
                // edge and 720 units up.
                page.AddText(text, 12, new UglyToad.PdfPig.Core.PdfPoint(72, 720), font);
            }
            return builder.Build();
        }

        /// <summary>
        /// Serialises the qpdf document so that PdfPig and PdfFacts can read the result.
        /// </summary>
        private static byte[] Save(QPdfDoc doc)
        {
            using var output = new MemoryStream();
            doc.Save(output);
            return output.ToArray();
        }

        /// <summary>
        /// Page numbers in a PageRotation are 1-based, while QPdfDoc.GetPage below takes a 0-based
        /// index.
        /// </summary>
        private static PageOpsPlan Rotate(params (int Page, int Degrees)[] rotations) =>
            new(rotations.Select(r => new PageRotation(r.Page, r.Degrees)).ToList());

        private static RedactionPlan Plan(PageOpsPlan ops) =>
            new("hash", [], [], ops, new CleaningPlan(false, false, false, false, false, false), "1");

        [Fact]
        public void Bundle_OfTwoPdfs_KeepsOrderAndText_AndTurnsTheChosenPage()
        {
            using var first = QPdfDoc.Load(new MemoryStream(MakePdf("Alpha one", "Alpha two")));
            using var second = QPdfDoc.Load(new MemoryStream(MakePdf("Beta one")));
            using var bundle = QPdfDoc.CreateEmpty();
            bundle.AppendPagesFrom(first);
            bundle.AppendPagesFrom(second);

            // Page 3 is the single page appended from the second document; its -90 turn is stored
            // as 270.
            PageRotations.Apply(bundle, Rotate((3, -90)));
            var bytes = Save(bundle);

            using var pig = PdfDocument.Open(bytes);
            Assert.Equal(3, pig.NumberOfPages);
            Assert.Equal(new[] { "Alpha one", "Alpha two", "Beta one" }, pig.GetPages().Select(p => p.Text).ToArray());
            Assert.Equal(new[] { 0, 0, 270 }, pig.GetPages().Select(p => p.Rotation.Value).ToArray());
            // The PdfFacts summary must begin with the saved file's byte count, its page count and
            // its encryption state.
            Assert.StartsWith($"{bytes.Length} bytes, 3 pages, not encrypted", PdfFacts.Of(bytes));
        }

        [Fact]
        public void Apply_AddsToTheExistingRotation_ModuloAFullTurn()
        {
            using var doc = QPdfDoc.Load(new MemoryStream(MakePdf("One")));
            PageRotations.Apply(doc, Rotate((1, 90)));
            // 90 plus -180 gives -90, which is brought into range as 270; adding 450 then gives
            // 720, a whole number of turns, so the result is 0.
            PageRotations.Apply(doc, Rotate((1, -180)));
            Assert.Equal(270, doc.GetPage(0).Rotate);
            PageRotations.Apply(doc, Rotate((1, 450)));
            Assert.Equal(0, doc.GetPage(0).Rotate);
        }

        /// <summary>
        /// Page 0 is below the 1-based range, page 3 is past the end of a two-page document, and 45
        /// degrees is not a multiple of 90.
        /// </summary>
        [Theory]
        [InlineData(0, 90)]
        [InlineData(3, 90)]
        [InlineData(1, 45)]
        public void Apply_RejectsAPageOutsideTheDocument_OrATurnOffTheRightAngles(int page, int degrees)
        {
            using var doc = QPdfDoc.Load(new MemoryStream(MakePdf("One", "Two")));
            Assert.Throws<ArgumentOutOfRangeException>(() => PageRotations.Apply(doc, Rotate((page, degrees))));
        }

        [Fact]
        public void Of_WithoutRotations_ReturnsTheOriginal_AndWithThem_WritesACopyThatDisposeDeletes()
        {
            var dir = Directory.CreateTempSubdirectory("bind037").FullName;
            try
            {
                var path = Path.Combine(dir, "in.pdf");
                File.WriteAllBytes(path, MakePdf("One", "Two"));
                var original = new PdfHandle(path, "sha");

                // With an empty rotation list, the wrapper hands back the very same handle instead
                // of a copy.
                using (var none = PageRotations.Of(original, Plan(Rotate()), dir))
                    Assert.Same(original, none.Handle);

                string rotated;
                using (var copy = PageRotations.Of(original, Plan(Rotate((2, 180))), dir))
                {
                    rotated = copy.Handle.Path;
                    Assert.NotEqual(path, rotated);
                    Assert.Equal(path, original.Path);
                    using var pig = PdfDocument.Open(rotated);
                    Assert.Equal(new[] { 0, 180 }, pig.GetPages().Select(p => p.Rotation.Value).ToArray());
                }
                // Disposing the copy's wrapper deleted the rotated file but left the original in
                // place.
                Assert.False(File.Exists(rotated));
                Assert.True(File.Exists(path));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
