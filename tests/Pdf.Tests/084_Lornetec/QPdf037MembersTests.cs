/*
 * Exercises QPdfDoc page editing and outline-destination resolution on PDFs built with PdfPig.
 * Documents are loaded from memory streams, edited through page handles, and, where the drawn
 * result matters, saved to a memory stream and read back with PdfPig.
 */
using System.IO;
using System.Linq;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Lornetec.Pdf.Tests
{
    /// <summary>The QPdfPage / QPdfOutlineCopier members Lornetec.Bind.Pdf calls (QPdfPage.ResourcesAndContents.cs, QPdfOutlineCopier.DestinationResolution.cs).</summary>
    public class QPdf037MembersTests
    {
        /// <summary>
        /// Page texts count from 1, so the page at index 0 reads "Page 1".
        /// </summary>
        private static byte[] MakePdf(int pages)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            for (var i = 1; i <= pages; i++)
                builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4)
                    .AddText($"Page {i}", 12, new UglyToad.PdfPig.Core.PdfPoint(72, 720), font);
            return builder.Build();
        }

        private static byte[] Save(QPdfDoc doc)
        {
            using var output = new MemoryStream();
            doc.Save(output);
            return output.ToArray();
        }

        [Fact]
        public void SetContents_ReplacesWhatThePageDraws()
        {
            using var doc = QPdfDoc.Load(new MemoryStream(MakePdf(2)));
            // GetPage is zero-based: index 1 is the second page, and an empty content stream
            // leaves it with no text.
            doc.GetPage(1).SetContents(doc.CreateStream(new byte[0]));

            using var pig = PdfDocument.Open(Save(doc));
            Assert.Equal(new[] { "Page 1", "" }, pig.GetPages().Select(p => p.Text).ToArray());
        }

        [Fact]
        public void CopyResourcesForEdit_EditsLandOnThatPageOnly()
        {
            using var doc = QPdfDoc.Load(new MemoryStream(MakePdf(2)));
            // GetInherited finds /Resources on the page or an ancestor node; giving the second
            // page that same dictionary makes both pages share it.
            var shared = doc.GetPage(0).GetHandle().GetInherited<QPdfDict>("/Resources");
            doc.GetPage(1).GetHandle().ReplaceKey("/Resources", shared);

            // The test shows the copy is the second page's own: removing /Font from it leaves the
            // first page's resources unchanged.
            var copy = doc.GetPage(1).CopyResourcesForEdit();
            copy.RemoveKey("/Font");

            Assert.True(doc.GetPage(0).Resources.HasKey("/Font"));
            Assert.False(doc.GetPage(1).Resources.HasKey("/Font"));
        }

        [Fact]
        public void ResolveDestination_GivesAnExplicitArrayBack_AndNullForAnUnknownName()
        {
            using var doc = QPdfDoc.Load(new MemoryStream(MakePdf(1)));
            // An explicit destination array [pageRef /Fit] comes back unchanged with its two
            // entries, while the name /Nowhere matches no named destination and gives null.
            var dest = doc.CreateArray();
            dest.Add(doc.GetPage(0).GetHandle());
            dest.Add(doc.CreateName("/Fit"));

            var resolved = QPdfOutlineCopier.ResolveDestination(doc, dest);
            Assert.NotNull(resolved);
            Assert.Equal(2, resolved!.Length);
            Assert.Null(QPdfOutlineCopier.ResolveDestination(doc, doc.CreateName("/Nowhere")));
        }
    }
}
