/*
 * Tests the document-format layer on small .docx packages that are built in memory with the Open
 * XML SDK and reopened read-only through DocxDocument. The tests check numbering text and paths,
 * style inheritance, the default paragraph style, strict-to-transitional conversion and theme
 * colour modifiers. The ordinal and colour-transform tests call their classes directly, with no
 * package. Each builder writes one package to a MemoryStream and returns its bytes only after the
 * WordprocessingDocument is disposed, because the package is flushed to the stream on dispose.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Docx.Format.Numbering.Ordinals;
using XNames = Lornetec.Docx.Schema.XNames;
using Lornetec.Utilities.NetStandard;
using Lornetec.Xml;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Word.Tests;

public class DocxFormatTests
{
    /// <summary>
    /// Every paragraph refers to numbering instance 1, and its level is set by ilvl.
    /// </summary>
    private static W.Paragraph NumberedParagraph(string text, int level) =>
        new(new W.ParagraphProperties(new NumberingProperties(
                new NumberingLevelReference { Val = level },
                new NumberingId { Val = 1 })),
            new W.Run(new W.Text(text)));

    /// <summary>
    /// Every level starts at 1. In the level text, %n stands for the current value of level n,
    /// counted from 1, so %1 is ilvl 0.
    /// </summary>
    private static Level Level(int ilvl, NumberFormatValues format, string text) =>
        new(new StartNumberingValue { Val = 1 },
            new NumberingFormat { Val = format },
            new LevelText { Val = text })
        { LevelIndex = ilvl };

    private static byte[] BuildNumberedDocx()
    {
        using var stream = new MemoryStream();
        using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            var numbering = main.AddNewPart<NumberingDefinitionsPart>();
            // Abstract numbering 0 has three levels, and level 2's text "%1.%2.%3" combines the
            // values of all three. Instance 1 points at it, so the paragraphs reach these levels
            // through that instance.
            numbering.Numbering = new W.Numbering(
                new AbstractNum(
                    Level(0, NumberFormatValues.Decimal, "%1."),
                    Level(1, NumberFormatValues.LowerLetter, "%2)"),
                    Level(2, NumberFormatValues.LowerRoman, "%1.%2.%3"))
                { AbstractNumberId = 0 },
                new W.NumberingInstance(new AbstractNumId { Val = 0 }) { NumberID = 1 });
            main.Document = new Document(new Body(
                NumberedParagraph("one", 0),
                NumberedParagraph("one a", 1),
                NumberedParagraph("one b", 1),
                NumberedParagraph("one b i", 2),
                NumberedParagraph("two", 0),
                NumberedParagraph("two a", 1)));
        }

        // ToArray runs after the using block has closed, so the disposed package has already been
        // written to the stream.
        return stream.ToArray();
    }

    private static byte[] BuildStyledDocx()
    {
        using var stream = new MemoryStream();
        using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            var styles = main.AddNewPart<StyleDefinitionsPart>();
            // Child is based on Base. Base gives bold and size 28, while Child adds red and
            // overrides the size with 32 (half-points, so 16pt rather than 14pt).
            styles.Styles = new Styles(
                new Style(
                    new StyleName { Val = "Base" },
                    new StyleRunProperties(new Bold(), new FontSize { Val = "28" }))
                { Type = StyleValues.Paragraph, StyleId = "Base" },
                new Style(
                    new StyleName { Val = "Child" },
                    new BasedOn { Val = "Base" },
                    new StyleRunProperties(new W.Color { Val = "FF0000" }, new FontSize { Val = "32" }))
                { Type = StyleValues.Paragraph, StyleId = "Child" });
            // The run adds direct italic on top of what the style chain gives.
            main.Document = new Document(new Body(
                new W.Paragraph(
                    new W.ParagraphProperties(new ParagraphStyleId { Val = "Child" }),
                    new W.Run(new W.RunProperties(new Italic()), new W.Text("styled")))));
        }

        return stream.ToArray();
    }

    [Fact]
    public void NumberingTextUsesEachLevelsFormatAndRestartsSubLevels()
    {
        using var document = DocxDocument.Open(BuildNumberedDocx(), isEditable: false);

        var values = NumberingUtils.GetNumberingsForParagraphs(document.MainDocxPart, document)
            .Select(n => n.NumberingInstance.Value)
            .ToList();

        // Traced: "one" gives 1.; "one a" and "one b" give a) and b); "one b i" gives 1.b.i (level
        // 0 is 1, level 1 is b, level 2 is i in lower roman); "two" gives 2.; "two a" gives a)
        // again, because level 1 restarts once level 0 advances.
        Assert.Equal(new[] { "1.", "a)", "b)", "1.b.i", "2.", "a)" }, values);
    }

    [Fact]
    public void NumberingPathIsWrittenAsJsonArray()
    {
        using var document = DocxDocument.Open(BuildNumberedDocx(), isEditable: false);

        var paths = NumberingUtils.GetNumberingsForParagraphs(document.MainDocxPart, document)
            .Select(n => n.NumberingInstance.NumPath)
            .ToList();

        // paths[3] is "one b i", at level 2, so its path holds one entry for each of levels 0 to
        // 2, giving three comma-separated items.
        Assert.StartsWith("[", paths[3]);
        Assert.EndsWith("]", paths[3]);
        Assert.Equal(3, paths[3]!.Split(',').Length);
    }

    [Fact]
    public void RunPropertiesInheritThroughBasedOnChainWithChildOverriding()
    {
        using var document = DocxDocument.Open(BuildStyledDocx(), isEditable: false);
        var run = document.MainDocxPart.XRoot!.Descendants(XNames.W.r).Single();

        var properties = document.MainDocxPart.EffectiveStyleDefinitionsCache.GetEffectiveRunProperties(run);

        // Bold comes from Base, italic from the run itself, colour from Child, and size 32 from
        // Child, which overrides Base's 28.
        Assert.True(properties.TryGet<Lornetec.Docx.Format.Styles.Bold>(out var bold) && bold.IsActive);
        Assert.True(properties.TryGet<Lornetec.Docx.Format.Styles.Italic>(out var italic) && italic.IsActive);
        Assert.True(properties.TryGet<Lornetec.Docx.Format.Styles.Color>(out var colour));
        Assert.Equal("FF0000", colour.Attribute(XNames.W.val)?.Value);
        Assert.True(properties.TryGet<Lornetec.Docx.Format.Styles.Sz>(out var size));
        Assert.Equal("32", size.Attribute(XNames.W.val)?.Value);
    }

    private static byte[] BuildDocx(Document document, Styles? styles = null)
    {
        using var stream = new MemoryStream();
        using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            if (styles is not null)
                main.AddNewPart<StyleDefinitionsPart>().Styles = styles;
            main.Document = document;
        }

        return stream.ToArray();
    }

    [Fact]
    public void ParagraphWithoutPropertiesTakesTheDefaultParagraphStyle()
    {
        // The style is marked Default, and the paragraph below has no properties of its own. The
        // test expects the centring to reach it through this default.
        var styles = new Styles(
            new Style(
                new StyleName { Val = "Normal" },
                new StyleParagraphProperties(new Justification { Val = JustificationValues.Center }))
            { Type = StyleValues.Paragraph, StyleId = "Normal", Default = true });
        using var document = DocxDocument.Open(
            BuildDocx(new Document(new Body(new W.Paragraph(new W.Run(new W.Text("plain"))))), styles), isEditable: false);
        var paragraph = document.MainDocxPart.XRoot!.Descendants(XNames.W.p).Single();

        var properties = document.MainDocxPart.EffectiveStyleDefinitionsCache.GetEffectiveParagraphProperties(paragraph);

        Assert.True(properties.TryGet<Lornetec.Docx.Format.Styles.Justification>(out var jc));
        Assert.Equal("center", jc.Attribute(XNames.W.val)?.Value);
    }

    [Fact]
    public void ToTransitionalSchemaWritesTheTransitionalConformance()
    {
        // The document is marked strict so that IsStrictSchema starts true, before the conversion
        // below.
        var document = new Document(new Body(new W.Paragraph(new W.Run(new W.Text("strict")))))
        {
            Conformance = DocumentConformance.strict,
        };
        using var strict = DocxDocument.Open(BuildDocx(document), isEditable: false);
        Assert.True(strict.IsStrictSchema);

        using var transitional = strict.ToTransitionalSchema();

        Assert.False(transitional.IsStrictSchema);
    }

    [Fact]
    public void SymbolAndCountingOrdinalsUseTheirOwnCharacters()
    {
        // Chicago ordinals use symbols, and 4 gives "§". Hebrew2 writes 10 as a single letter and
        // 12 as two letters, for 10 plus 2. Japanese counting spells 21 as two-ten-one.
        Assert.Equal("§", new ChicagoOrdinal().At(4));
        Assert.Equal("י", new Hebrew2().At(10));
        Assert.Equal("יב", new Hebrew2().At(12));
        Assert.Equal("二十一", new JapaneseCounting().At(21));
    }

    [Theory]
    [InlineData(1, "First")]
    [InlineData(3, "Third")]
    [InlineData(12, "Twelfth")]
    [InlineData(20, "Twentieth")]
    [InlineData(21, "Twenty-first")]
    [InlineData(342, "Three hundred forty-second")]
    public void OrdinalTextTurnsTheLastWordIntoAnOrdinal(int index, string expected)
    {
        // Only the last word becomes an ordinal. For example, 342 gives "Three hundred
        // forty-second", and only "second" is changed.
        Assert.Equal(expected, new OrdinalText().At(index));
    }

    [Fact]
    public void DigitOrdinalsMapEachDigit()
    {
        // The ideograph, full-width and hex ordinals write the number digit by digit in their own
        // characters: 10 gives one and zero, and 26 gives 1A in base 16.
        Assert.Equal("一〇", new IdeographDigital().At(10));
        Assert.Equal("１２", new DecimalFullWidth().At(12));
        Assert.Equal("1A", new HexOrdinal().At(26));
        Assert.Equal("ББ", new RussianUpper().At(32));
    }

    [Fact]
    public void TableLetterOrdinalsGiveNothingForAZeroStart()
    {
        Assert.Equal(string.Empty, new RussianLower().At(0));
    }

    [Fact]
    public void ArabicAbjadFollowsAbjadOrderAndRepeats()
    {
        // Abjad order puts jim third and ghayn at 28, the last letter. At 29 the sequence starts
        // again with alif, written twice.
        Assert.Equal("ج", new ArabicAbjad().At(3));
        Assert.Equal("غ", new ArabicAbjad().At(28));
        Assert.Equal("اا", new ArabicAbjad().At(29));
    }

    [Fact]
    public void DrawingMlColourTransformsFollowTheSpecification()
    {
        // Pure red has cyan both as its complement and as its RGB inverse. For mid grey 128,
        // Tint(0) gives white, Tint(1) leaves it unchanged and Shade(0) gives black, and Gamma
        // followed by InverseGamma returns the same colour.
        var red = System.Drawing.Color.FromArgb(255, 0, 0);
        Assert.Equal(System.Drawing.Color.FromArgb(0, 255, 255).ToArgb(), red.Complement().ToArgb());
        Assert.Equal(System.Drawing.Color.FromArgb(0, 255, 255).ToArgb(), red.Inverse().ToArgb());

        var grey = System.Drawing.Color.FromArgb(128, 128, 128);
        Assert.Equal(System.Drawing.Color.White.ToArgb(), grey.Tint(0).ToArgb());
        Assert.Equal(grey.ToArgb(), grey.Tint(1).ToArgb());
        Assert.Equal(System.Drawing.Color.Black.ToArgb(), grey.Shade(0).ToArgb());
        Assert.True(grey.Tint(0.5).R > grey.R);
        Assert.True(grey.Shade(0.5).R < grey.R);
        Assert.True(grey.Gamma().R > grey.R);
        Assert.Equal(grey.ToArgb(), grey.Gamma().InverseGamma().ToArgb());
    }

    private static System.Drawing.Color ThemeAccent1(string colour)
    {
        // Writes a minimal theme whose colour scheme holds only accent1, with the caller's colour
        // element placed inside it.
        using var stream = new MemoryStream();
        using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            main.Document = new Document(new Body(new W.Paragraph(new W.Run(new W.Text("themed")))));
            // The writer and the theme stream are disposed before the document at the end of the
            // block, so the theme text is flushed before the package is written.
            using var theme = main.AddNewPart<ThemePart>().GetStream(FileMode.Create);
            using var writer = new StreamWriter(theme);
            writer.Write($"""
                <a:theme xmlns:a="http://schemas.openxmlformats.org/drawingml/2006/main" name="T"><a:themeElements>
                <a:clrScheme name="T"><a:accent1>{colour}</a:accent1></a:clrScheme>
                </a:themeElements></a:theme>
                """);
        }
        using var document = DocxDocument.Open(stream.ToArray(), isEditable: false);

        Assert.True(Lornetec.Docx.Format.Colours.ThemeCache.From(document).TryGetValue("accent1", out var accent));
        return accent;
    }

    [Fact]
    public void ThemeColourWithSaturationModulationIsDesaturated()
    {
        // Traced: FF0000 is hue 0, saturation 100% and lightness 50% in HSL. A satMod of 50%
        // halves the saturation, and at lightness 50% the channels become 0.75 and 0.25, which
        // round to 191 and 64.
        var accent = ThemeAccent1("""<a:srgbClr val="FF0000"><a:satMod val="50%"/></a:srgbClr>""");

        Assert.Equal(System.Drawing.Color.FromArgb(191, 64, 64).ToArgb(), accent.ToArgb());
    }

    [Fact]
    public void ThemeColourWithHueOffsetTurnsByTheAngle()
    {
        // DrawingML angles are in 60000ths of a degree, so -7200000 is -120°. Red's hue of 0 turns
        // to 240°, which is blue.
        var accent = ThemeAccent1("""<a:srgbClr val="FF0000"><a:hueOff val="-7200000"/></a:srgbClr>""");

        Assert.Equal(System.Drawing.Color.FromArgb(0, 0, 255).ToArgb(), accent.ToArgb());
    }
}
