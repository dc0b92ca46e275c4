/*
 * Builds one-slide PowerPoint files through PptxChangeListTests.MakePptx in a temporary folder for
 * each test, runs the PowerPoint redline comparer on them, and reads the output back with the Open
 * XML SDK. PptxComparer is checked to refuse when the Aspose Slides licence is denied.
 * PptxComparerCore is checked for strike and underline on changed words, for plain runs on
 * unchanged text, and for a picture fill kept on a shape that exists only on the right. Each core
 * run gets an EventRegistry built from a fresh config's markup settings.
 */
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Aspose.Slides;
using Lornetec.BipartiteMatching;
using Lornetec.Pptx.ChangeList;
using Lornetec.Pptx.Redline;
using Lornetec.ThirdParty.License;
using Lornetec.Utilities.NetCore;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Lornetec.Formats.Tests;

/// <summary>
/// xUnit creates a new instance for each test, so every test gets its own directory, and Dispose
/// deletes it recursively.
/// </summary>
public sealed class PptxRedlineTests : IDisposable
{
    // The text diff and matching code calls the native string_diff library.
    static PptxRedlineTests() => CompareNativeLibraries.Initialize(new NativeLibraryLoader());

    private readonly string _dir = System.IO.Directory.CreateTempSubdirectory("pptx-redline-").FullName;

    public void Dispose() => System.IO.Directory.Delete(_dir, true);

    /// <summary>
    /// Only the Slides check depends on the flag; every other licence check answers false.
    /// </summary>
    private sealed class AccessControl(bool slides) : IThirdPartyLicenseAccessControl
    {
        public bool CanUseAsposeCellsLicense() => false;
        public bool CanUseAsposeSlidesLicense() => slides;
        public bool CanUseAsposeWordsLicense() => false;
        public bool CanUseApryseLicense() => false;
        public bool CanUseTungstenLicense() => false;
    }

    /// <summary>
    /// Writes a single-shape presentation holding the given runs and returns its path.
    /// </summary>
    private string Write(string name, params string[] runs)
    {
        var path = Path.Combine(_dir, name);
        using (var pptx = PptxChangeListTests.MakePptx(("Body", 40, 40, 600, 80, runs)))
        using (var file = File.Create(path))
        {
            // Both the generated stream and the file are disposed when the using block ends, so
            // the file is complete before it is compared.
            pptx.CopyTo(file);
        }

        return path;
    }

    /// <summary>The runs of the output's first text shape: text, struck through, underlined.</summary>
    private static List<(string Text, bool Struck, bool Underlined)> Runs(string path)
    {
        using var doc = PresentationDocument.Open(path, false);
        // Single() also makes the read fail unless the output has exactly one slide.
        var slide = doc.PresentationPart!.SlideParts.Single().Slide;
        // Runs come from every shape on the slide in document order. A missing text counts as
        // empty, and only single strike and single underline count as true.
        return slide.Descendants<A.Run>()
            .Select(r => (r.Text?.Text ?? string.Empty,
                r.RunProperties?.Strike?.Value == A.TextStrikeValues.SingleStrike,
                r.RunProperties?.Underline?.Value == A.TextUnderlineValues.Single))
            .ToList();
    }

    [Fact]
    public void Compare_RefusesWhenSlidesLicenceIsDenied()
    {
        var left = Write("left.pptx", "The quick brown fox");
        var right = Write("right.pptx", "The quick red fox");
        var comparer = new PptxComparer(new SlidesActivator(new LicenseRepository(new AccessControl(false))));

        // The wrong files are never produced: Throws requires exactly LicenseAccessDeniedException
        // from Compare.
        Assert.Throws<LicenseAccessDeniedException>(() => comparer.Compare((FilePath)left, (FilePath)right));
    }

    [Fact]
    public void CompareCore_StrikesDeletedWordAndUnderlinesInsertedWord()
    {
        var left = Write("left.pptx", "The quick brown fox");
        var right = Write("right.pptx", "The quick red fox");
        var output = Path.Combine(_dir, "redline.pptx");
        var registry = new EventRegistry(new PowerPointRedlineConfig().MarkupSettings);

        new PptxComparerCore(new PowerPointRedlineConfig())
            .Compare((FilePath)left, (FilePath)right, registry, (FilePath)output);

        var runs = Runs(output);
        // The runs are joined so that a word split across runs is still found.
        var text = string.Concat(runs.Select(r => r.Text));
        Assert.Contains("brown", text);
        Assert.Contains("red", text);
        // "The quick brown fox" becomes "The quick red fox": deleted "brown" is struck only,
        // inserted "red" is underlined only, and the shared "quick" has neither mark.
        Assert.Contains(runs, r => r.Text.Contains("brown") && r.Struck && !r.Underlined);
        Assert.Contains(runs, r => r.Text.Contains("red") && r.Underlined && !r.Struck);
        Assert.Contains(runs, r => r.Text.Contains("quick") && !r.Struck && !r.Underlined);
    }

    [Fact]
    public void CompareCore_SameTextLeavesNoMarkup()
    {
        var left = Write("left.pptx", "Quarterly results");
        var right = Write("right.pptx", "Quarterly results");
        var output = Path.Combine(_dir, "redline.pptx");
        var registry = new EventRegistry(new PowerPointRedlineConfig().MarkupSettings);

        new PptxComparerCore(new PowerPointRedlineConfig { ShowMatchesInGreyscale = false })
            .Compare((FilePath)left, (FilePath)right, registry, (FilePath)output);

        var runs = Runs(output);
        Assert.Equal("Quarterly results", string.Concat(runs.Select(r => r.Text)));
        // Identical inputs must give the same joined text with no struck or underlined run.
        Assert.DoesNotContain(runs, r => r.Struck || r.Underlined);
    }

    [Fact]
    public void CompareCore_InsertedShapeKeepsItsPictureFill()
    {
        var left = Write("left.pptx", "Quarterly results");
        var right = Path.Combine(_dir, "right.pptx");
        // The right file has two shapes, so the one holding "A brand new box" exists only on that
        // side.
        using (var pptx = PptxChangeListTests.MakePptx(
                   ("Body", 40, 40, 600, 80, ["Quarterly results"]),
                   ("Added", 40, 300, 600, 80, ["A brand new box"])))
        using (var file = File.Create(right))
        {
            pptx.CopyTo(file);
        }

        // The added shape is filled with a one-pixel picture.
        using (var doc = PresentationDocument.Open(right, true))
        {
            var slidePart = doc.PresentationPart!.SlideParts.Single();
            var image = slidePart.AddImagePart(ImagePartType.Png);
            using (var png = new MemoryStream(Convert.FromBase64String(
                       "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==")))
            {
                image.FeedData(png);
            }

            // The fill is a BlipFill that points at the image part through its relationship id.
            slidePart.Slide.Descendants<P.Shape>().Single(s => s.InnerText.Contains("brand new")).ShapeProperties!
                .AppendChild(new A.BlipFill(new A.Blip { Embed = slidePart.GetIdOfPart(image) }, new A.Stretch(new A.FillRectangle())));
        }

        var output = Path.Combine(_dir, "redline.pptx");
        var registry = new EventRegistry(new PowerPointRedlineConfig().MarkupSettings);

        new PptxComparerCore(new PowerPointRedlineConfig())
            .Compare((FilePath)left, (FilePath)right, registry, (FilePath)output);

        using var result = PresentationDocument.Open(output, false);
        var added = result.PresentationPart!.SlideParts.Single().Slide
            .Descendants<P.Shape>().Single(s => s.InnerText.Contains("brand new"));
        // In the output, the added shape has no solid fill, and its picture blip carries an
        // AlphaModulationFixed child.
        Assert.Null(added.ShapeProperties!.GetFirstChild<A.SolidFill>());
        Assert.NotNull(added.ShapeProperties!.GetFirstChild<A.BlipFill>()?.Blip?.GetFirstChild<A.AlphaModulationFixed>());
    }
}
