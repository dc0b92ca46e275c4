/*
 * Drives each worker task kind through one TaskExecutor in-process, keeping every input and output
 * under a per-test temporary directory that Dispose removes. Run builds a TaskSpec the way a
 * submission arrives, hashing each input file and adding outDir. Completed unwraps the resulting
 * event or fails the test with it. Later steps feed earlier outputs back in: extracted texts go to
 * text.align, the redacted PDF goes to verify.pages, an encrypted export goes to unlock, and the
 * checked template goes to both assembly kinds. Output file names are asserted exactly, and each
 * carries the task id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Text;
using Lornetec.Bind.Worker;
using Lornetec.Bind.Worker.Contracts;
using Lornetec.CDiff;
using Lornetec.Utilities.NetCore;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Exceptions;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Lornetec.Bind.Tests
{
    /// <summary>
    /// Each task kind through <see cref="TaskExecutor.RunAsync"/>, in-process, as WorkerHost hands a submission on once
    /// its warm-up has passed (the warm-up itself stops at the Aspose licences, which are not in this repository).
    /// </summary>
    public sealed partial class TaskKindTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own directory and its
        /// own executor.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("bind-tasks-").FullName;
        private readonly TaskExecutor executor = new();

        // As the worker's Program.Main does before its host starts: the project's native diff library is found beside
        // the assemblies.
        static TaskKindTests() => new NativeLibraryLoader().Initialize(typeof(SuffixAutomaton).Assembly);

        /// <summary>
        /// Outputs land here, and each expected output path below is built from it.
        /// </summary>
        private string OutDir => Path.Combine(dir, "out");

        public void Dispose()
        {
            executor.Dispose();
            // Cleanup failures from locked or read-only files are swallowed, so they cannot fail a
            // test that has already passed.
            try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public async Task ConvertKinds_TextBecomesAPdf_APlainPdfPassesThrough_AndOfficeStopsAtTheLicence()
        {
            var text = Path.Combine(dir, "note.txt");
            File.WriteAllText(text, "First line\nSecond line\n");
            var docx = Word.Tests.ComparableDocx.Write(dir, "letter.docx", "Dear Sir");

            // The converted PDF is named from the task id with an s1 suffix, as the next assertion
            // shows.
            var converted = Completed(await Run("c1", "convert.text", new() { ["format"] = "TXT" }, [text]));
            var pdf = Assert.Single(converted.Outputs).TempPath;
            Assert.Equal(Path.Combine(OutDir, "c1.s1.pdf"), pdf);
            using (var doc = PdfDocument.Open(pdf))
                Assert.Equal(new[] { "First", "line", "Second", "line" }, doc.GetPage(1).GetWords().Select(w => w.Text));

            // An unencrypted PDF has nothing to show: no output, no warning.
            var passed = Completed(await Run("c2", "convert.pdf", new() { ["format"] = "pdf" }, [pdf]));
            Assert.Empty(passed.Outputs);
            Assert.Empty(passed.Warnings);

            // Details carries only the exception's type name, and no partial PDF is left in the
            // output folder.
            var office = Assert.IsType<TaskEvent.Failed>(await Run("c3", "convert.office", new() { ["format"] = "docx" }, [docx]));
            Assert.Equal("internal", office.ErrorKey);
            Assert.Equal(nameof(Lornetec.ThirdParty.License.LicenseException), office.Details);
            Assert.False(File.Exists(Path.Combine(OutDir, "c3.s1.pdf")));
        }

        [Fact]
        public async Task TextKinds_ExtractEachVersion_AlignThem_AndPiiScanWithoutAModelFails()
        {
            var oldPdf = Write("old.pdf", WorkerProcessTests.Pdf("The quick brown fox"));
            var newPdf = Write("new.pdf", WorkerProcessTests.Pdf("A quick brown fox"));

            // Each version is extracted by its own task, and the alignment names both texts by the
            // hashes of these outputs.
            var oldText = Assert.Single(Completed(await Run("x1", "text.extract", new(), [oldPdf])).Outputs);
            var newText = Assert.Single(Completed(await Run("x2", "text.extract", new(), [newPdf])).Outputs);
            using (var stream = File.OpenRead(oldText.TempPath))
            {
                var t = new DocumentTextJson().Read(stream);
                Assert.Equal(Hash(oldPdf), t.InputHash);
                Assert.Equal("The quick brown fox", Assert.Single(t.Pages).Text);
            }

            var aligned = Assert.Single(Completed(await Run("x3", "text.align", new(), [oldText.TempPath, newText.TempPath])).Outputs);
            TextAlignment alignment;
            using (var stream = File.OpenRead(aligned.TempPath))
                alignment = TextAlignmentJson.Read(stream);
            Assert.Equal((oldText.Hash, newText.Hash), (alignment.OldTextHash, alignment.NewTextHash));
            // " quick brown fox" is common to both texts.
            Assert.Contains(alignment.Blocks, b => b.Kind == BlockKind.Equal && b.Length >= " quick brown fox".Length);

            var pin = new string('0', 64);
            // The model folder exists but holds no files, so the scan reports modelUnavailable.
            var pii = Assert.IsType<TaskEvent.Failed>(await Run("x4", "pii.scan",
                new() { ["modelDir"] = Directory.CreateDirectory(Path.Combine(dir, "model")).FullName, ["modelSha256"] = pin, ["vocabSha256"] = pin },
                [oldText.TempPath]));
            Assert.Equal("modelUnavailable", pii.ErrorKey);
        }

        [Fact]
        public async Task RedactRewrite_RemovesThePlannedText_AndVerifyPagesFindsNothingLeft()
        {
            var original = Write("s2.pdf", WorkerProcessTests.Pdf("Hello secret world"));
            Quad rect;
            using (var doc = PdfDocument.Open(original))
            {
                // Letters 6 to 11 follow "Hello " and spell "secret". Their box, widened by one
                // unit on each side, sets the rect's horizontal extent over a 15-unit band from y
                // 715.
                var secret = doc.GetPage(1).Letters.Skip(6).Take(6).ToList();
                float left = (float)secret.Min(l => l.BoundingBox.Left) - 1, right = (float)secret.Max(l => l.BoundingBox.Right) + 1;
                rect = Quad.FromRect(left, 715, right - left, 15);
            }
            // The plan names the original by its content hash and redacts one rect on page 1.
            var plan = new RedactionPlan(Hash(original), [new PageRedaction(1, [rect], [], false)], [],
                new PageOpsPlan([]), new CleaningPlan(false, false, false, false, false, false), "1");
            var planFile = Write("plan.json", VerifyJson.Bytes(plan));

            var redacted = Assert.Single(Completed(await Run("r1", "redact.rewrite", new(), [original, planFile])).Outputs).TempPath;
            using (var doc = PdfDocument.Open(redacted))
            {
                var words = doc.GetPage(1).GetWords().Select(w => w.Text).ToList();
                Assert.Contains("Hello", words);
                Assert.DoesNotContain("secret", words);
            }

            // The verify request wraps the same plan with an empty compiled term query and no term
            // exemptions.
            var request = Write("request.json", VerifyJson.Bytes(new VerifyRequest(plan, new CompiledQuery([], false, false), TermExemptions.None)));
            var verified = Assert.Single(Completed(await Run("r2", "verify.pages", new(), [original, redacted, request])).Outputs).TempPath;
            // verify.pages takes the original, the redacted PDF and the request, and writes one
            // part file.
            Assert.Equal(Path.Combine(OutDir, "r2-verify-1-1.json"), verified);
            VerificationPart part;
            using (var stream = File.OpenRead(verified))
                part = VerifyJson.Read<VerificationPart>(stream);
            // The part records the hash of the request file it answers.
            Assert.Equal(Hash(request), part.RequestHash);
            Assert.NotEmpty(part.Results);
            Assert.All(part.Results, r => Assert.Empty(r.Findings));
        }

        [Fact]
        public async Task RedactRewrite_ThatFailsPartway_LeavesNoOutputBehind()
        {
            // The input has a PDF header and end marker but no valid body, so the rewrite task
            // fails; the test then checks that nothing is left at its output path.
            var original = Write("broken.pdf", System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\nnot a pdf body\n%%EOF\n"));
            var plan = new RedactionPlan(Hash(original), [], [], new PageOpsPlan([]),
                new CleaningPlan(false, false, false, false, false, false), "1");
            var planFile = Write("plan.json", VerifyJson.Bytes(plan));

            Assert.IsType<TaskEvent.Failed>(await Run("r3", "redact.rewrite", new(), [original, planFile]));
            Assert.False(File.Exists(Path.Combine(OutDir, "r3.s3.pdf")));
        }

        [Fact]
        public async Task RenderThumbs_WritesOnePngAPageAtTheWidthAsked()
        {
            var pdf = Write("s2.pdf", WorkerProcessTests.Pdf("one", "two"));

            // The width is passed as a string option, and each page's PNG must come out exactly
            // that wide.
            var thumbs = Completed(await Run("t1", "render.thumbs", new() { ["width"] = "120" }, [pdf]));

            Assert.Equal(new[] { "t1-p1.png", "t1-p2.png" }, thumbs.Outputs.Select(o => Path.GetFileName(o.TempPath)));
            Assert.All(thumbs.Outputs, o => Assert.Equal(120, Image.Identify(o.TempPath).Width));
        }

        [Fact]
        public async Task ExportWrite_ProtectsEachPageGroup_AndUnlockOpensOneWithItsPassword()
        {
            var verified = Write("s5.pdf", WorkerProcessTests.Pdf("one", "two", "three"));

            // "1-1|2-3" asks for two groups: page one alone, and pages two to three. With protect
            // set, the task secret "pw" becomes the password of each export.
            var exported = Completed(await Run("e1", "export.write", new() { ["pages"] = "1-1|2-3", ["protect"] = "true" }, [verified], "pw"));
            Assert.Equal(new[] { "e1.0.export.pdf", "e1.1.export.pdf" }, exported.Outputs.Select(o => Path.GetFileName(o.TempPath)));
            var second = exported.Outputs[1].TempPath;
            // PdfPig refuses to open the encrypted group without a password.
            Assert.Throws<PdfDocumentEncryptedException>(() => PdfDocument.Open(second).Dispose());

            // A wrong secret fails with needsPassword instead of producing output.
            var wrong = Assert.IsType<TaskEvent.Failed>(await Run("u1", "unlock", new(), [second], "nope"));
            Assert.Equal("needsPassword", wrong.ErrorKey);
            var unlocked = Assert.Single(Completed(await Run("u2", "unlock", new(), [second], "pw")).Outputs).TempPath;
            using var doc = PdfDocument.Open(unlocked);
            Assert.Equal(new[] { "two", "three" }, doc.GetPages().Select(p => p.Text));
        }

        [Fact]
        public async Task TemplateCheck_RefusesAComment_ThenTheCheckedTemplateCoversTheFrontMatterAndTheBundle()
        {
            var docx = Word.Tests.ComparableDocx.Write(dir, "template.docx", "Cover page");

            // The document written by ComparableDocx has a comments part. The check refuses it,
            // still writing its verdict JSON but no template copy.
            var refused = Completed(await Run("k1", "template.check", new() { ["paper"] = "A4" }, [docx]));
            Assert.Equal(new[] { "k1.template.json" }, refused.Outputs.Select(o => Path.GetFileName(o.TempPath)));
            Assert.Contains(Verdict(refused).Refused, i => i.Code == "comment" && i.Part == "word/comments.xml");

            using (var word = WordprocessingDocument.Open(docx, true))
                word.MainDocumentPart!.DeletePart(word.MainDocumentPart.WordprocessingCommentsPart!);
            var check = Completed(await Run("k2", "template.check", new() { ["paper"] = "A4" }, [docx]));
            Assert.Equal(new[] { "k2.template.json", "k2.template.docx" }, check.Outputs.Select(o => Path.GetFileName(o.TempPath)));
            var verdict = Verdict(check);
            Assert.True(verdict.Accepted);
            Assert.Equal(1, verdict.CoverPages);

            var template = check.Outputs[1].TempPath;
            var one = Write("one.pdf", WorkerProcessTests.Pdf("first statement"));
            var two = Write("two.pdf", WorkerProcessTests.Pdf("second statement"));
            // Two one-page entries, numbering from the first page, and front matter whose Template
            // points at the checked copy by both hash and path.
            var request = new AssemblyRequest(PaperSize.A4,
                [Entry("e1", "First statement", one), Entry("e2", "Second statement", two)],
                new NumberingRule(NumberingStart.FirstPage), [],
                new FrontMatterRequest(new CoverDetails("High Court", "HC-1", "A v B", [], "Trial", "Trial bundle", "Counsel"),
                    new IndexTemplate([IndexColumn.Tab, IndexColumn.Title, IndexColumn.Pages], false))
                { Template = new WordTemplateFile(Hash(template)) { Path = template } });
            var requestFile = Write("assembly.json", VerifyJson.Bytes(request));
            var terms = Write("terms.json", VerifyJson.Bytes(new CompiledQuery([], false, false)));

            var front = Completed(await Run("a1", "assemble.frontMatter", new(), [requestFile, template]));
            Assert.Equal(new[] { "a1.frontmatter.pdf", "a1.frontmatter.json" }, front.Outputs.Select(o => Path.GetFileName(o.TempPath)));
            int frontPages;
            using (var doc = PdfDocument.Open(front.Outputs[0].TempPath))
                frontPages = doc.NumberOfPages;
            // The front-matter JSON must report the same page count the PDF actually has, plus the
            // one cover page.
            Assert.Equal($"{{\"pages\":{frontPages},\"coverPages\":1}}", File.ReadAllText(front.Outputs[1].TempPath));

            // assemble.bundle takes the request, the terms, the template and then each entry's PDF
            // in entry order.
            var bundle = Completed(await Run("a2", "assemble.bundle", new(), [requestFile, terms, template, one, two]));
            Assert.Equal(new[] { "a2.assembly.json", "a2.bundle.pdf" }, bundle.Outputs.Select(o => Path.GetFileName(o.TempPath)));
            AssemblyResult result;
            using (var stream = File.OpenRead(bundle.Outputs[0].TempPath))
                result = VerifyJson.Read<AssemblyResult>(stream);
            Assert.True(result.Written);
            Assert.Equal(frontPages, result.FrontMatterPages);
            using (var doc = PdfDocument.Open(bundle.Outputs[1].TempPath))
            {
                // The bundle is the front matter followed by one page per entry, so the second
                // statement sits on the last page.
                Assert.Equal(frontPages + 2, doc.NumberOfPages);
                Assert.Contains("second statement", doc.GetPage(frontPages + 2).Text);
            }
        }

        [Fact]
        public async Task FrontMatter_WithoutATemplate_FillsTheBuiltInCoverWithTheRequestsDetails()
        {
            // The index template is passed as null, and each run must yield a single page.
            var cover = new FrontMatterRequest(new CoverDetails("High Court", "HC-1", "Acme v Beta",
                [new CoverParty("Acme Ltd", "Claimant"), new CoverParty("Beta plc", "Defendant")], "Trial", "Trial bundle", "Counsel"), null!);
            // The default layout (builtIn:cover@2) on A4, and the US one on Letter.
            foreach (var (id, paper, front) in new[] { ("b1", PaperSize.A4, cover), ("b2", PaperSize.Letter, cover with { CoverLayout = "builtIn:cover-us@1" }) })
            {
                var request = Write(id + ".json", VerifyJson.Bytes(new AssemblyRequest(paper, [], new NumberingRule(NumberingStart.FirstPage), [], front)));
                var pdf = Completed(await Run(id, "assemble.frontMatter", new(), [request])).Outputs[0].TempPath;
                using var doc = PdfDocument.Open(pdf);
                var page = Assert.Single(doc.GetPages());
                // The page width must match the paper size to zero decimal places.
                Assert.Equal(paper.Width, page.Width, 0);
                var text = string.Join(" ", page.GetWords().Select(w => w.Text));
                Assert.All(new[] { "High Court", "HC-1", "Acme v Beta", "Acme Ltd", "Beta plc", "Defendant", "Trial bundle", "Prepared by Counsel" },
                    detail => Assert.Contains(detail, text));
            }
        }

        [Fact]
        public async Task MarkInventory_ListsThePlacedImageAndTheMetadata()
        {
            var builder = new PdfDocumentBuilder();
            builder.DocumentInformation.Title = "Brief";
            // An 8 by 8 red PNG stretched over a 100 by 100 rect is the only image, and Title is
            // the only information entry set.
            using (var image = new Image<Rgba32>(8, 8, Color.Red))
            using (var png = new MemoryStream())
            {
                image.SaveAsPng(png);
                builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4)
                    .AddPng(png.ToArray(), new UglyToad.PdfPig.Core.PdfRectangle(72, 600, 172, 700));
            }
            var pdf = Write("original.pdf", builder.Build());

            var output = Assert.Single(Completed(await Run("m1", "mark.inventory", new(), [pdf])).Outputs).TempPath;

            Assert.Equal(Path.Combine(OutDir, "m1.inventory.json.gz"), output);
            MarkInventory inventory;
            using (var stream = File.OpenRead(output))
                inventory = MarkInventoryJson.Read(stream);
            // The inventory names its input by hash and page count, lists the one image and leaves
            // none unread.
            Assert.Equal((Hash(pdf), 1), (inventory.InputHash, inventory.PageCount));
            Assert.Single(inventory.Images);
            Assert.Empty(inventory.ImagesUnread);
            Assert.Contains(inventory.Objects, o => o.Kind == "metadata" && o.Ref == "info:Title");
        }

        private static TemplateCheck Verdict(TaskEvent.Completed check)
        {
            using var stream = File.OpenRead(check.Outputs[0].TempPath);
            return VerifyJson.Read<TemplateCheck>(stream);
        }

        private static AssemblyEntry Entry(string id, string title, string path) =>
            new(id, title, new EntryContent.Prepared(path, [1], new Dictionary<int, SourceRedaction>())) { Tab = id };

        private string Write(string name, byte[] bytes)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static string Hash(string path) => Sha256Hex.Of(File.ReadAllBytes(path));

        /// <summary>
        /// Any other event, such as Failed, fails the test and prints the event.
        /// </summary>
        private static TaskEvent.Completed Completed(TaskEvent e) =>
            e as TaskEvent.Completed ?? throw new Xunit.Sdk.XunitException($"expected Completed, got {e}");

        /// <summary>Submits one task as WorkerHost does: the inputs by path and content hash, outDir among the options.</summary>
        private Task<TaskEvent> Run(string id, string kind, Dictionary<string, string> options, string[] inputs, string? secret = null)
        {
            // Adds outDir to the caller's dictionary in place.
            options["outDir"] = OutDir;
            // Each input is named by its SHA-256 and its path. The task gets five minutes and the
            // optional secret that serves as a password.
            var spec = new TaskSpec(id, kind, [.. inputs.Select(p => new TaskInput(Hash(p), p))], options, TimeSpan.FromMinutes(5), secret);
            // Progress events are discarded, and only the final event is returned.
            return executor.RunAsync(spec, _ => { }, CancellationToken.None);
        }
    }
}
