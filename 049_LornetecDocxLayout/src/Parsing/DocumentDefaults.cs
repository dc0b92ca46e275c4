using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Document-wide paragraph and run defaults, falling back to Aptos 12&#160;pt with 8&#160;pt after and 1.15 auto line spacing when no docDefaults block is present.
/// </summary>
internal sealed class DocumentDefaults
{
    /// <summary>
    /// Seeded only when a docDefaults block exists but resolves no font family; a missing block
    /// uses Aptos instead.
    /// </summary>
    internal const string AppDefaultRunFontFamily = "Times New Roman";

    public DocumentDefaults(ParagraphPropertiesDelta paragraph, RunPropertiesDelta run, bool runFontIsAppDefaultSeed)
    {
        Paragraph = paragraph;
        Run = run;
        RunFontIsAppDefaultSeed = runFontIsAppDefaultSeed;
    }

    public static DocumentDefaults Read(DocDefaults? docDefaults, ThemeFonts theme, ThemeColors themeColors, bool openTypeFeatures)
    {
        // Without paragraph defaults, spacing is 0 before, 160 twips (8 pt) after, and 1.15 auto
        // line spacing.
        var paragraph = docDefaults?.ParagraphPropertiesDefault is null
            ? new ParagraphPropertiesDelta { SpacingBefore = 0, SpacingAfter = UnitConversions.TwipsToPoints(160), LineSpacing = new LineSpacing(LineSpacingRule.Auto, 1.15) }
            : ParagraphPropertiesDelta.Read(docDefaults.ParagraphPropertiesDefault.ParagraphPropertiesBaseStyle);
        // Text-frame settings are always cleared, so the document default never puts paragraphs
        // into a frame.
        paragraph.TextFrame = null;

        // Only a fully missing docDefaults block gets Aptos 12 pt; a block without run defaults is
        // read from null and may still fall to the app default font below.
        var run = docDefaults is null
            ? new RunPropertiesDelta { FontFamily = "Aptos", FontSize = 12 }
            : RunPropertiesDelta.Read(docDefaults.RunPropertiesDefault?.RunPropertiesBaseStyle, theme, themeColors, openTypeFeatures);
        var appDefaultRunFontFamilySeed = false;
        if (docDefaults is not null && run.FontFamily is null)
        {
            run.FontFamily = AppDefaultRunFontFamily;
            appDefaultRunFontFamilySeed = true;
        }

        return new DocumentDefaults(paragraph, run, appDefaultRunFontFamilySeed);
    }

    public ParagraphPropertiesDelta Paragraph { get; }

    public RunPropertiesDelta Run { get; }

    /// <summary>
    /// True when <see cref="Run"/>'s font family is Word's <c>"Times New Roman"</c> app default for a docDefaults block that omits it — not an authored `w:rFonts` resolution.
    /// </summary>
    public bool RunFontIsAppDefaultSeed { get; }
}
