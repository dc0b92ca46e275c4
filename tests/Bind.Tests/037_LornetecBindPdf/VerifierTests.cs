/*
 * Each test writes an original PDF and a candidate output with PdfPig's writer into a temporary
 * directory. It then runs Verifier over page 1 with a plan that removes the area around "secret"
 * in "Hello secret world". Verify measures that area from the original's letters. It also passes
 * the x position of "world" to a callback, so each test can build its output in the same layout.
 * Results are keyed by check id, so a test reads the "glyphs" or "pixels" findings directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.Bind.Pdf;
using Lornetec.Bind.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Lornetec.Bind.Tests
{
    /// <summary>The verification checks over a redacted output against its original: what they pass and
    /// what they find.</summary>
    public class VerifierTests
    {
        /// <summary>A one-page PDF with the given runs on one line and a line of its own below.</summary>
        private static byte[] Pdf(params (string Text, double X)[] runs)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            var page = builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
            // Every run goes on the same baseline at y 720. The fixed line at y 600 gives each
            // page content that lies outside the removed area.
            foreach (var (text, x) in runs)
                page.AddText(text, 12, new UglyToad.PdfPig.Core.PdfPoint(x, 720), font);
            page.AddText("Untouched line below", 12, new UglyToad.PdfPig.Core.PdfPoint(72, 600), font);
            return builder.Build();
        }

        /// <summary>
        /// Runs every check on page 1 of an output made from "Hello secret world", with a plan that
        /// removed "secret"; returns each check's findings.
        /// </summary>
        private static Dictionary<string, List<CheckFinding>> Verify(System.Func<double, byte[]> output)
        {
            // The directory is deleted in the finally block, even when a check throws.
            var dir = Directory.CreateTempSubdirectory("bind-verify").FullName;
            try
            {
                var original = Pdf(("Hello secret world", 72));
                Quad rect;
                double world;
                using (var doc = PdfDocument.Open(original))
                {
                    var letters = doc.GetPage(1).Letters;
                    // The indices assume one letter per character, spaces included: 0 to 4 are
                    // "Hello", 6 to 11 are "secret" and 13 is the "w" of "world".
                    var secret = letters.Skip(6).Take(6).ToList();
                    // A 1-point margin on each side makes the box cover the glyph edges as well as
                    // their advance.
                    float left = (float)secret.Min(l => l.BoundingBox.Left) - 1, right = (float)secret.Max(l => l.BoundingBox.Right) + 1;
                    // The box spans y 715 to 730, around the 12-point line at baseline 720, and
                    // stays clear of the line at 600.
                    rect = Quad.FromRect(left, 715, right - left, 15);
                    world = letters[13].StartBaseLine.X;
                }
                File.WriteAllBytes(Path.Combine(dir, "original.pdf"), original);
                File.WriteAllBytes(Path.Combine(dir, "output.pdf"), output(world));
                // The plan holds one page redaction with this single rectangle, no other page
                // operations and every cleaning option off.
                var plan = new RedactionPlan("original", [new PageRedaction(1, [rect], [], false)], [],
                    new PageOpsPlan([]), new CleaningPlan(false, false, false, false, false, false), "1");
                var context = new VerifyContext(new PdfHandle(Path.Combine(dir, "original.pdf"), "original"),
                    new PdfHandle(Path.Combine(dir, "output.pdf"), "output"), plan,
                    new CompiledQuery([], false, false), TermExemptions.None);
                return Verifier.Run(context, new PageRange(1, 1), dir, default).Results
                    .ToDictionary(r => r.CheckId, r => r.Findings.ToList());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CleanOutput_PassesEveryCheck()
        {
            // "Hello" and "world" keep their original positions, so only "secret" is gone. All six
            // checks run and none reports anything.
            var results = Verify(world => Pdf(("Hello", 72), ("world", world)));

            // Sorting the keys keeps the assertion independent of the order in which checks run.
            Assert.Equal(new[] { "glyphs", "images", "improper", "paths", "pixels", "terms" }, results.Keys.Order().ToArray());
            Assert.All(results, r => Assert.Empty(r.Value));
        }

        [Fact]
        public void TextLeftUnderTheRemovedArea_IsAGlyphFinding()
        {
            // The output is the original unchanged, so "secret" still sits under the removed box.
            var results = Verify(_ => Pdf(("Hello secret world", 72)));

            // PdfPig findings quote the text between single quotes, and Split('\'')[1] takes it.
            // Joined and trimmed, the quoted pieces must spell "secret". Nothing visible changed,
            // so pixels stays empty.
            Assert.Equal("secret", string.Concat(results["glyphs"].Where(f => f.Kind == "glyph" && f.Detail.StartsWith("PdfPig "))
                .Select(f => f.Detail.Split('\'')[1])).Trim());
            Assert.Empty(results["pixels"]);
        }

        [Fact]
        public void TextLeftUnderTheRemovedArea_IsFoundByPdfiumToo()
        {
            var results = Verify(_ => Pdf(("Hello secret world", 72)));

            // The same leftover text must also be reported from PDFium's extraction.
            Assert.Equal("secret", string.Concat(results["glyphs"].Where(f => f.Detail.StartsWith("PDFium "))
                .Select(f => f.Detail.Split('\'')[1])).Trim());
        }

        [Fact]
        public void ChangeOutsideTheRemovedArea_IsAPixelsFinding()
        {
            // "world!" adds a glyph beyond the removed box. That gives exactly one pixels finding,
            // and no text lies inside the box.
            var results = Verify(world => Pdf(("Hello", 72), ("world!", world)));

            var finding = Assert.Single(results["pixels"]);
            Assert.Equal("pixels", finding.Kind);
            Assert.Empty(results["glyphs"]);
        }
    }
}
