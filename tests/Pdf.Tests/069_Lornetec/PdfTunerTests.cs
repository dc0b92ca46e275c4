/*
 * Resolves the PDF tuner through an IoC container that holds a test licence policy and checks how
 * the PDF-to-Word conversion and the command-line entry refuse to run, and that no .docx is
 * written. It also calls the line-number detector and the structure comparison directly. Policy
 * answers every licence query with a fixed value, except CanUseApryseLicense, which can be set and
 * which counts its calls so a test can tell whether a denial is cached. Each instance creates a
 * unique temporary directory, which MakePdf writes its one-page input into and Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using Lornetec.Docx.Common;
using Lornetec.Ioc;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Tuner;
using Lornetec.PDF.Tuner.Steps;
using Lornetec.ThirdParty.License;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Lornetec.Pdf.Tests
{
    /// <summary>
    /// The tuner's PDF-to-Word runs behind PDFNet.Initialize with the Apryse licence from
    /// LicenseRepository. This build carries no Apryse licence, so the conversion is refused
    /// before any page is read: these tests check that refusal and that no .docx is written.
    /// </summary>
    public class PdfTunerTests : IDisposable
    {
        /// <summary>
        /// An init-only Apryse flag is set in an object initializer and stays false when it is left
        /// out, as in the structure-compare test.
        /// </summary>
        private sealed class Policy : IThirdPartyLicenseAccessControl
        {
            public bool Apryse { get; init; }
            public int ApryseChecks { get; private set; }
            public bool CanUseAsposeCellsLicense() => false;
            public bool CanUseAsposeSlidesLicense() => false;
            public bool CanUseAsposeWordsLicense() => false;
            /// <summary>
            /// The counter goes up before the answer is returned, so every query is counted
            /// whatever its result.
            /// </summary>
            public bool CanUseApryseLicense() { ApryseChecks++; return Apryse; }
            public bool CanUseTungstenLicense() => false;
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the path exists by the time
        /// CreateDirectory runs.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "tuner-" + Guid.NewGuid().ToString("N"));

        public PdfTunerTests() => Directory.CreateDirectory(m_dir);

        public void Dispose() => Directory.Delete(m_dir, true);

        private string MakePdf()
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            var page = builder.AddPage(PageSize.A4);
            page.AddText("Hello tuner", 12, new UglyToad.PdfPig.Core.PdfPoint(72, 720), font);
            var path = Path.Combine(m_dir, "in.pdf");
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        private static PdfTuner ResolveTuner(Policy policy, out IocContainer container)
        {
            container = new IocContainer();
            // The policy instance is registered on the builder before LoadAndStart builds and
            // starts the container with the two modules.
            container.Builder.RegisterInstance<IThirdPartyLicenseAccessControl>(policy);
            container.LoadAndStart(new ThirdPartyLicenseModule(), new PdfTunerModule());
            // PdfTuner.Factory is a delegate resolved from the container and invoked here with a
            // default TunerConfig; the container is passed out so the caller can dispose it.
            return container.Get<PdfTuner.Factory>()(new TunerConfig());
        }

        [Fact]
        public void PdfToWordIsRefusedWhenTheApryseLicenceIsDenied()
        {
            var policy = new Policy { Apryse = false };
            IPdfToDocxConverter tuner = ResolveTuner(policy, out var container);
            using (container)
            {
                var docx = Path.Combine(m_dir, "out.docx");

                var e = Assert.Throws<LicenseAccessDeniedException>(() => tuner.ConvertFileToDocx(MakePdf(), docx));
                Assert.Equal("Apryse is not available.", e.Message);
                Assert.False(File.Exists(docx));

                // A denial is not remembered: the next conversion asks the policy again.
                Assert.Throws<LicenseAccessDeniedException>(() => tuner.ConvertFileToDocx(MakePdf(), docx));
                // Two conversion attempts give two policy checks.
                Assert.Equal(2, policy.ApryseChecks);
            }
        }

        [Fact]
        public void PdfToWordIsRefusedWhenTheAllowedLicenceIsNotEmbedded()
        {
            IPdfToDocxConverter tuner = ResolveTuner(new Policy { Apryse = true }, out var container);
            using (container)
            {
                var docx = Path.Combine(m_dir, "out.docx");

                // With the policy allowing the licence, the failure comes one step later, and the
                // message names the missing embedded resource.
                var e = Assert.Throws<LicenseException>(() => tuner.ConvertFileToDocx(MakePdf(), docx, stripLineNumbers: true));
                Assert.Contains("Apryse.License.bin", e.Message);
                Assert.False(File.Exists(docx));
            }
        }

        [Fact]
        public void CommandLineStartReportsTheRefusalAndWritesNothing()
        {
            var docx = Path.Combine(m_dir, "out.docx");

            // Run returns a task whose Result is an exit code: 1 for the refused two-argument
            // conversion, and 2, a different code, when only the input path is given.
            Assert.Equal(1, Lornetec.Pdf.Tuner.Tuner.Run(new[] { MakePdf(), docx }).Result);
            Assert.False(File.Exists(docx));
            Assert.Equal(2, Lornetec.Pdf.Tuner.Tuner.Run(new[] { MakePdf() }).Result);
        }

        /// <summary>
        /// Every candidate has the same box from x 30 to 36, 10 high at the given top, so all of
        /// them lie in one column; the text-element list is left empty.
        /// </summary>
        private static LineNumberCandidate Number(int value, float top) =>
            new(value, Rectangle.FromEdges(30f, 36f, top, top + 10f), new List<TextElement>());

        [Fact]
        public void LineNumbersCountingByOneNeedFifteenInOneColumn()
        {
            // Value n sits at top 1000 - 20n, so 1 is at 980 and 15 at 700; the detector returns
            // all 15 boxes, but null for the first 14.
            var fifteen = Enumerable.Range(1, 15).Select(n => Number(n, 1000 - n * 20)).ToList();
            var boxes = LineNumberDetector.Detect(fifteen);
            Assert.NotNull(boxes);
            Assert.Equal(15, boxes!.Count);

            Assert.Null(LineNumberDetector.Detect(fifteen.Take(14).ToList()));
        }

        [Fact]
        public void LineNumbersCountingByFiveNeedFour()
        {
            // Values 5, 10, 15 and 20 sit at tops 1000, 900, 800 and 700; four are enough for a
            // step of five, three are not.
            var byFive = new[] { 5, 10, 15, 20 }.Select((n, i) => Number(n, 1000 - i * 100)).ToList();
            Assert.Equal(4, LineNumberDetector.Detect(byFive)!.Count);
            Assert.Null(LineNumberDetector.Detect(byFive.Take(3).ToList()));
        }

        [Fact]
        public void StructureCompareStripsOnlyTheTaggedSideOrBothOnAMismatch()
        {
            // Compare works with a policy that denies everything, so comparing structure info
            // needs no licence.
            var analyzer = new PdfStructureAnalyzer(new LicenseRepository(new Policy()));
            var untagged = new PdfStructureInfo(false, false, 0, Array.Empty<string>());
            var tagged = new PdfStructureInfo(true, true, 3, new[] { "Document", "Document" });

            // In these cases, the first flag is set when both sides agree, the second when the
            // left side is to be stripped, the third when the right is; a tagged side against an
            // untagged one is the side that gets stripped.
            Assert.Equal(new PdfStructureCompatibility(true, false, false), analyzer.Compare(untagged, untagged));
            Assert.Equal(new PdfStructureCompatibility(false, true, false), analyzer.Compare(tagged, untagged));
            Assert.Equal(new PdfStructureCompatibility(false, false, true), analyzer.Compare(untagged, tagged));
            // Duplicates collapse and only the presence of StructParents counts.
            Assert.Equal(new PdfStructureCompatibility(true, false, false),
                analyzer.Compare(tagged, new PdfStructureInfo(true, true, 40, new[] { "Document" })));
            // Tags that differ only in HasMarkInfo count as a mismatch, so both sides are
            // stripped.
            Assert.Equal(new PdfStructureCompatibility(false, true, true),
                analyzer.Compare(tagged, tagged with { HasMarkInfo = false }));
        }

        [Fact]
        public void StructureAnalysisCannotStartWithoutTheLicence()
        {
            var analyzer = new PdfStructureAnalyzer(new LicenseRepository(new Policy { Apryse = false }));
            // Starting the analyzer without the licence throws InvalidOperationException, not the
            // LicenseAccessDeniedException seen from the conversion.
            Assert.Throws<InvalidOperationException>(() => analyzer.EnsureInitialized());
        }
    }
}
