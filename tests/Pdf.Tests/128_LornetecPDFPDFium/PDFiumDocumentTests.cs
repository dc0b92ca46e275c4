/*
 * Checks PDFiumDocument on PDFs built with PdfPig: loading, page sizes, protection, page text,
 * rejecting non-PDF bytes, adding, copying and removing pages, saving, and concatenating.
 * TwoPagePdf gives every test the same layout, so indices and sizes are known. Page 0 is 612 x 792
 * with text, and page 1 is a blank 300 x 400. The static constructor loads the native library
 * before any test in the class touches PDFiumDocument.
 */
using System;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Lornetec.Pdf.Tests
{
    public class PDFiumDocumentTests
    {
        static PDFiumDocumentTests() => PdfiumLibrary.Load();

        /// <summary>A letter-size page with one line of text and a 300 x 400 page without text.</summary>
        private static byte[] TwoPagePdf(string text)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            var first = builder.AddPage(612, 792);
            first.AddText(text, 12, new PdfPoint(72, 700), font);
            builder.AddPage(300, 400);
            return builder.Build();
        }

        [Fact]
        public void Load_ReadsPageCountAndSizes()
        {
            using var document = PDFiumDocument.Load(TwoPagePdf("Hello"));

            Assert.Equal(2, document.Pages.Count);
            // Sizes are compared to 3 decimal places, in the same units the pages were built with.
            Assert.Equal(612, document.PageSizes[0].Width, 3);
            Assert.Equal(792, document.PageSizes[0].Height, 3);
            Assert.Equal(300, document.PageSizes[1].Width, 3);
            Assert.Equal(400, document.PageSizes[1].Height, 3);
        }

        [Fact]
        public void FileInformation_AnUnencryptedPdfIsNotProtected()
        {
            using var document = PDFiumDocument.Load(TwoPagePdf("Hello"));

            Assert.False(document.FileInformation.IsProtected);
        }

        // Text goes through FPDFText_GetCharInfo, an export of the product's own PDFium build (the
        // stand-in in stubs/PDFium).
        [Fact]
        public void Page_ReadsItsText()
        {
            using var document = PDFiumDocument.Load(TwoPagePdf("Hello"));
            // The page is disposed before the document, in reverse order of the using
            // declarations.
            using var page = document.Pages[0];

            // Contains is used instead of equality, so characters around the word do not fail the
            // test.
            var text = new string(page.TextCharacters.Select(c => c.Character).ToArray());

            Assert.Contains("Hello", text);
        }

        [Fact]
        public void Load_RejectsBytesThatAreNoPdf()
        {
            // Eight bytes with no PDF header must give ContentUnreadableException, not a generic
            // failure.
            Assert.Throws<PDFiumDocument.ContentUnreadableException>(
                () => PDFiumDocument.Load(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
        }

        [Fact]
        public void Pages_AddBlankPage_AppendsPageOfThatSize()
        {
            using var document = PDFiumDocument.Load(TwoPagePdf("Hello"));

            // The two existing pages take indices 0 and 1, so the new page is at index 2.
            var added = document.Pages.Add(new Size(200, 100));

            Assert.Equal(2, added.AddedPageIndex);
            Assert.Equal(3, document.Pages.Count);
            Assert.Equal(200, document.PageSizes[2].Width, 3);
            Assert.Equal(100, document.PageSizes[2].Height, 3);
        }

        [Fact]
        public void Pages_RemoveAt_DropsThePage()
        {
            using var document = PDFiumDocument.Load(TwoPagePdf("Hello"));

            // Removing index 0 moves the 300 x 400 page to index 0.
            document.Pages.RemoveAt(0);

            Assert.Equal(1, document.Pages.Count);
            Assert.Equal(300, document.PageSizes[0].Width, 3);
        }

        [Fact]
        public void Pages_AddPageOfAnotherDocument_CopiesThatPage()
        {
            using var document = PDFiumDocument.Load(TwoPagePdf("One"));
            using var source = PDFiumDocument.Load(TwoPagePdf("Two"));

            // Copies the source's blank 300 x 400 page, which lands at index 2 after this
            // document's two pages.
            document.Pages.Add(source.Pages[1]);

            Assert.Equal(3, document.Pages.Count);
            Assert.Equal(300, document.PageSizes[2].Width, 3);
        }

        [Fact]
        public void Save_WritesAPdfThatLoadsAgain()
        {
            byte[] saved;
            using (var document = PDFiumDocument.Load(TwoPagePdf("Hello")))
            {
                // The document is disposed before the reload, so the saved bytes must stand on
                // their own.
                saved = document.Save();
            }

            using var reloaded = PDFiumDocument.Load(saved);
            Assert.Equal(2, reloaded.Pages.Count);
        }

        [Fact]
        public void Concatenate_JoinsThePagesOfBothDocuments()
        {
            using var first = PDFiumDocument.Load(TwoPagePdf("One"));
            using var second = PDFiumDocument.Load(TwoPagePdf("Two"));

            // Pages keep the order of the sequence. Index 3 is the second document's blank 300 x
            // 400 page.
            using var joined = PDFiumDocument.Concatenate(new[] { first, second }.AsEnumerable());

            Assert.Equal(4, joined.Pages.Count);
            Assert.Equal(300, joined.PageSizes[3].Width, 3);
        }
    }
}
