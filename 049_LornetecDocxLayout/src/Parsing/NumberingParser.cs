using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Drawing;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;
using SkiaSharp;
using LevelOverride = Lornetec.Docx.Layout.Model.LevelOverride;
using LevelSuffix = Lornetec.Docx.Layout.Model.LevelSuffix;
using NumberingPictureBullet = Lornetec.Docx.Layout.Model.NumberingPictureBullet;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Reads the numbering part into <see cref="NumberingDefinitions"/> — the abstract definitions
/// (each level's format, separator and indents) and the numbering instances that reference
/// them. Numbering-symbol run properties apply the same delta reader as runs, with the theme,
/// so a symbol's font, size and color cascade correctly.
/// </summary>
/// <remarks>
/// An abstract definition can name a numbering style that supplies its levels: when the
/// definition carries no levels of its own, the numbering style its <c>w:numStyleLink</c> names
/// supplies them through that style's numbering instance, with the instance's level overrides
/// applied.
///
/// <c>w:numPicBullet</c> elements in the numbering part declare embedded images that the
/// per-level <c>w:lvlPicBulletId</c> property references. Each picture's image relationship
/// resolves to the raw bytes; the picture's declared size (VML <c>v:shape/@style</c>, DrawingML
/// <c>wp:extent</c>) sizes the glyph, falling back to the image's intrinsic size. A picture whose
/// image cannot be loaded is dropped so the level's text glyph still renders.
/// </remarks>
internal static class NumberingParser
{
    public static NumberingDefinitions Parse(Numbering? numbering, Styles? styles = null, ThemeFonts? theme = null, ThemeColors? themeColors = null, NumberingDefinitionsPart? numberingPart = null, List<Diagnostic>? diagnostics = null)
    {
        if (numbering is null)
            return NumberingDefinitions.Empty;

        // Picture bullets are read before the levels because each level looks up its
        // w:lvlPicBulletId in this map. With no diagnostics list, warnings go to a throwaway list.
        var pictureBullets = ReadPictureBullets(numbering, numberingPart, diagnostics ?? []);

        // Worked out once per part and passed to every level, including levels inside overrides.
        var legalNumberingDefault = IsEnglish(styles);

        // Abstract definitions: their levels, names and numbering style links.
        var abstractLevels = new Dictionary<int, Dictionary<int, NumberingLevel>>();
        var styleLinks = new Dictionary<int, string>();
        var names = new Dictionary<int, string>();
        foreach (var abstractNum in numbering.Elements<AbstractNum>())
        {
            // Definitions whose id does not parse are skipped, so any instance that references
            // them finds no definition.
            if (OoxmlToken.LenientInt(abstractNum.AbstractNumberId?.InnerText) is not { } id)
                continue;

            var name = abstractNum.AbstractNumDefinitionName?.Val?.Value;
            if (!string.IsNullOrEmpty(name))
                names[id] = name!;

            var levels = new Dictionary<int, NumberingLevel>();
            foreach (var level in abstractNum.Elements<Level>())
                if (ReadLevel(level, theme, themeColors, pictureBullets, legalNumberingDefault) is { } parsed)
                    levels[parsed.Level] = parsed;
            // Every parsed definition gets an entry, even an empty one, because an empty level set
            // is what triggers the style-link lookup below.
            abstractLevels[id] = levels;

            var style = abstractNum.GetFirstChild<NumberingStyleLink>()?.Val?.Value;
            if (!string.IsNullOrEmpty(style))
                styleLinks[id] = style!;
        }

        // Instances, including per-level overrides and start-at overrides.
        var instances = new Dictionary<int, NumberingInstanceDefinition>();
        var abstractNumIdByInstance = new Dictionary<int, int>();
        foreach (var instance in numbering.Elements<NumberingInstance>())
        {
            // An instance needs both its own id and an abstract id; an instance missing either is
            // dropped entirely, along with its overrides.
            if (OoxmlToken.LenientInt(instance.NumberID?.InnerText) is not { } numId)
                continue;
            if (OoxmlToken.LenientInt(instance.AbstractNumId?.Val?.InnerText) is not { } abstractNumId)
                continue;

            var overrides = new Dictionary<int, LevelOverride>();
            foreach (var levelOverride in instance.Elements<DocumentFormat.OpenXml.Wordprocessing.LevelOverride>())
            {
                if (OoxmlToken.LenientInt(levelOverride.LevelIndex?.InnerText) is not { } levelIndex)
                    continue;
                // w:startOverride carries the override's start value in w:val.
                var startOverride = OoxmlToken.LenientInt(levelOverride.GetFirstChild<StartOverrideNumberingValue>()?.Val?.InnerText);
                // An overridden level is specified by a complete w:lvl element, which
                // replaces the corresponding level of the referenced definition.
                var replacementLevel = levelOverride.GetFirstChild<Level>()
                    is { } overrideLevel
                    ? ReadLevel(overrideLevel, theme, themeColors, pictureBullets, legalNumberingDefault)
                    : null;
                // A level override with neither a start value nor a usable w:lvl is still
                // recorded, as an entry with both parts null.
                overrides[levelIndex] = new LevelOverride(startOverride, replacementLevel);
            }
            instances[numId] = new NumberingInstanceDefinition(numId, abstractNumId, overrides);
            abstractNumIdByInstance[numId] = abstractNumId;
        }

        // Numbering styles and the numbering instances they carry.
        var styleNumbering = new Dictionary<string, int>(StringComparer.Ordinal);
        if (styles is not null)
        {
            foreach (var style in styles.Elements<Style>())
            {
                if (OoxmlToken.RawText(style.Type) != "numbering")
                    continue;
                var styleId = style.StyleId?.Value;
                if (styleId is null)
                    continue;
                // Only the numbering instance named in the style's paragraph properties is
                // recorded; a numbering style without one cannot supply levels.
                var instanceId = style.StyleParagraphProperties?
                    .GetFirstChild<NumberingProperties>()?.NumberingId?.Val?.InnerText;
                if (instanceId is not null && OoxmlToken.LenientInt(instanceId) is { } linkedId)
                    styleNumbering[styleId] = linkedId;
            }
        }

        // An abstract definition without levels of its own takes them from the numbering style it
        // links to, via that style's numbering instance.
        var definitions = new Dictionary<int, AbstractNumberingDefinition>(abstractLevels.Count);
        foreach (var abstractNumberId in abstractLevels.Keys)
            definitions[abstractNumberId] = BuildDefinition(
                abstractNumberId,
                new HashSet<int>());

        AbstractNumberingDefinition BuildDefinition(int abstractNumberId, HashSet<int> visiting) =>
            new(abstractNumberId, BuildLevels(abstractNumberId, visiting))
            {
                Name = names.GetValueOrDefault(abstractNumberId),
            };

        IReadOnlyDictionary<int, NumberingLevel> BuildLevels(int abstractNumberId, HashSet<int> visiting)
        {
            var levels = abstractLevels[abstractNumberId];
            // A definition keeps its own levels when it has any, when it links to no style, or
            // when it is already on the current resolution path; the last check stops a cycle of
            // style links from recursing forever.
            if (levels.Count > 0
                || !styleLinks.TryGetValue(abstractNumberId, out var linkedStyle)
                || !visiting.Add(abstractNumberId))
                return levels;

            // The linked style's own numbering: its instance's abstract definition.
            return styleNumbering.TryGetValue(linkedStyle, out var linkedInstance)
                && abstractNumIdByInstance.TryGetValue(linkedInstance, out var target)
                && target != abstractNumberId
                && abstractLevels.ContainsKey(target)
                ? OverrideLevels(BuildLevels(target, visiting), linkedInstance)
                : levels;
        }

        // The instance's overrides replace the corresponding levels of the referenced abstract
        // definition.
        IReadOnlyDictionary<int, NumberingLevel> OverrideLevels(
            IReadOnlyDictionary<int, NumberingLevel> levels,
            int numId)
        {
            if (!instances.TryGetValue(numId, out var instance) || instance.Overrides.Count == 0)
                return levels;

            // The result is a copy, so the target definition's own level map stays unchanged when
            // another definition borrows its levels through a style.
            var result = new Dictionary<int, NumberingLevel>(levels);
            foreach (var (levelIndex, levelOverride) in instance.Overrides)
                if (NumberingDefinitions.OverlayLevel(levels.GetValueOrDefault(levelIndex), levelOverride) is { } overridden)
                    result[levelIndex] = overridden;
            return result;
        }

        return new NumberingDefinitions(definitions, instances);
    }

    private static NumberingLevel? ReadLevel(Level level, ThemeFonts? theme, ThemeColors? themeColors, IReadOnlyDictionary<int, NumberingPictureBullet> pictureBullets, bool legalNumberingDefault)
    {
        if (OoxmlToken.LenientInt(level.LevelIndex?.InnerText) is not { } levelIndex)
            return null;

        NumberingPictureBullet? pictureBullet = null;
        // A level whose picture id has no loaded bullet gets no picture, so its text glyph renders
        // instead.
        if (OoxmlToken.LenientInt(level.GetFirstChild<LevelPictureBulletId>()?.Val?.InnerText) is { } pictureId)
            pictureBullet = pictureBullets.GetValueOrDefault(pictureId);

        var delta = ParagraphPropertiesDelta.Read(level.PreviousParagraphProperties);
        var parsed = new NumberingLevel
        {
            Level = levelIndex,
            Start = OoxmlToken.LenientInt(level.StartNumberingValue?.Val?.InnerText) ?? 0,
            Format = ParseFormat(OoxmlToken.RawText(level.NumberingFormat?.Val), legalNumberingDefault),
            LevelText = level.LevelText?.Val?.Value ?? string.Empty,
            // w:isLgl toggle, default on when the element omits @val.
            IsLegal = level.GetFirstChild<IsLegalNumberingStyle>() is { } isLegal
                && (OoxmlToken.OnOff(isLegal.Val) ?? true),
            // Absent w:lvlSuff defaults to a tab; w:space and w:nothing are the only
            // other suffixes, so an unknown value reads as the default.
            Suffix = ParseSuffix(OoxmlToken.RawText(level.LevelSuffix?.Val)),
            // w:lvlRestart: the level restarts after the given level.
            RestartAfterLevel = OoxmlToken.LenientInt(level.GetFirstChild<LevelRestart>()?.Val?.InnerText),
            // Absent w:lvlJc justifies the number within its box to the left.
            Alignment = ParseAlignment(OoxmlToken.RawText(level.LevelJustification?.Val)),
            StartIndent = delta.StartIndent,
            EndIndent = delta.EndIndent,
            FirstLineIndent = delta.FirstLineIndent,
            SpacingBefore = delta.SpacingBefore,
            SpacingAfter = delta.SpacingAfter,
            LineSpacing = delta.LineSpacing,
            TabStops = delta.TabStopsByTwip is { } tabs
                ? tabs.Values.OrderBy(stop => stop.Position).ToArray()
                : [],
            RunProperties = ParseLevelRunProperties(level.NumberingSymbolRunProperties, theme, themeColors),
            PictureBullet = pictureBullet,
        };
        return parsed;
    }

    // <w:numPicBullet w:numPicBulletId> with <w:pict> (VML) or <w:drawing> (DrawingML)
    // containing the picture and its sizing.
    private static IReadOnlyDictionary<int, NumberingPictureBullet> ReadPictureBullets(
        Numbering numbering,
        NumberingDefinitionsPart? numberingPart,
        List<Diagnostic> diagnostics)
    {
        var bullets = new Dictionary<int, NumberingPictureBullet>();
        // Without the part, no image relationship can resolve, so every picture bullet is ignored.
        if (numberingPart is null)
            return bullets;

        foreach (var picBullet in numbering.Elements<DocumentFormat.OpenXml.Wordprocessing.NumberingPictureBullet>())
        {
            if (OoxmlToken.LenientInt(LocalAttr(picBullet, "numPicBulletId")) is not { } bulletId)
                continue;

            var (relationshipId, declaredWidth, declaredHeight) = ReadPictureBullet(picBullet);
            if (relationshipId is null)
            {
                diagnostics.Add(new Diagnostic(
                    "num-pic-bullet-missing",
                    DiagnosticSeverity.Warning,
                    $"Numbering picture bullet {bulletId} has no resolvable image relationship; the bullet glyph is used.",
                    "numbering/numPicBullet"));
                continue;
            }

            var image = ImageLoader.LoadImage(
                relationshipId,
                numberingPart,
                "numbering/numPicBullet",
                diagnostics,
                ImageLoader.ImageAnchoring.Inline,
                ImageLoader.ImageFallback.Dropped);
            // ImageLoader records its own diagnostic when loading fails, so none is added here.
            if (image is null)
                continue;

            // A declared size (extent / VML shape style) overrides the image's intrinsic size;
            // otherwise the picture renders at its intrinsic size.
            if (declaredWidth <= 0 || declaredHeight <= 0)
            {
                var (intrinsicWidth, intrinsicHeight) = IntrinsicSize(image);
                if (declaredWidth <= 0)
                    declaredWidth = intrinsicWidth;
                if (declaredHeight <= 0)
                    declaredHeight = intrinsicHeight;
            }

            bullets[bulletId] = new NumberingPictureBullet(image, declaredWidth, declaredHeight);
        }

        return bullets;
    }

    private static (double Width, double Height) IntrinsicSize(ImageRef image)
    {
        // Empty or undecodable data yields (0, 0), so the bullet can end up with a zero size.
        if (image.Data.Length == 0)
            return (0, 0);

        var info = SKBitmap.DecodeBounds(image.Data);
        if (info.Width <= 0 || info.Height <= 0)
            return (0, 0);

        // Pixels are taken at 0.75 pt each (96 DPI).
        const double pxToPoints = 0.75;
        // For example, a 32 × 16 px image becomes 24 × 12 pt.
        return (info.Width * pxToPoints, info.Height * pxToPoints);
    }

    // w:pict carries the picture in <v:imagedata r:id> and the size in the VML shape style
    // attribute; w:drawing carries the picture in <a:blip r:embed> and the size in
    // <wp:extent cx cy> (EMUs → points).
    private static (string? RelationshipId, double Width, double Height) ReadPictureBullet(OpenXmlElement picBullet)
    {
        // The DrawingML extent is read first, so a VML picture with no usable shape size falls
        // back on any wp:extent found inside the same bullet.
        var (width, height) = ReadDrawingExtent(picBullet);

        // Elements are matched by local name only, so VML and DrawingML elements are found under
        // any namespace prefix.
        var imageData = Descendant(picBullet, "imagedata");
        if (imageData is not null && LocalAttr(imageData, "id") is { } vmlId)
        {
            var (declaredWidth, declaredHeight) = ReadShapeSize(picBullet);
            // When a VML image is present it takes priority over a DrawingML blip.
            return (vmlId, declaredWidth > 0 ? declaredWidth : width, declaredHeight > 0 ? declaredHeight : height);
        }

        var blip = Descendant(picBullet, "blip");
        if (blip is not null && LocalAttr(blip, "embed") is { } drawingId)
            return (drawingId, width, height);

        return (null, 0, 0);
    }

    private static (double Width, double Height) ReadShapeSize(OpenXmlElement picBullet)
    {
        var shape = Descendant(picBullet, "shape");
        if (shape is null)
            return (0, 0);

        var style = VmlCss.ParseStyle(LocalAttr(shape, "style"));
        // A missing length or one that does not convert becomes 0, which later counts as
        // undeclared.
        var width = style.TryGetValue("width", out var rawWidth) ? VmlCss.AbsoluteLengthToPoints(rawWidth) ?? 0 : 0;
        var height = style.TryGetValue("height", out var rawHeight) ? VmlCss.AbsoluteLengthToPoints(rawHeight) ?? 0 : 0;
        return (width, height);
    }

    private static (double Width, double Height) ReadDrawingExtent(OpenXmlElement picBullet)
    {
        var extent = Descendant(picBullet, "extent");
        if (extent is null)
            return (0, 0);

        // An unreadable or out-of-range coordinate reads as zero.
        static double ReadCoord(string? value)
        {
            // The limit keeps the size inside a range layout can use; a larger or unparseable
            // value becomes 0, which falls back on the intrinsic size.
            if (OoxmlMeasure.EmusToPoints(value) is not { } points || Math.Abs(points) > 2147483648.0)
                return 0;
            return points;
        }
        var width = ReadCoord(LocalAttr(extent, "cx"));
        var height = ReadCoord(LocalAttr(extent, "cy"));
        return (width, height);
    }

    private static OpenXmlElement? Descendant(OpenXmlElement root, string localName) =>
        root.Descendants().FirstOrDefault(e => string.Equals(e.LocalName, localName, StringComparison.Ordinal));

    /// <summary>
    /// Matches on local name and ignores the namespace, so r:id, r:embed and unprefixed attributes
    /// are all found by the same lookup.
    /// </summary>
    private static string? LocalAttr(OpenXmlElement element, string localName)
    {
        foreach (var attribute in element.GetAttributes())
            if (string.Equals(attribute.LocalName, localName, StringComparison.Ordinal))
                return attribute.Value;
        return null;
    }

    // The symbol's run properties are an rPr subset, so they read with the run reader, theme
    // fonts and theme colors resolved by the same cascade as a document run. An empty result
    // stays absent.
    private static NumberingLevelRunProperties? ParseLevelRunProperties(
        NumberingSymbolRunProperties? runProperties, ThemeFonts? theme, ThemeColors? themeColors)
    {
        if (runProperties is null)
            return null;

        // The true flag is passed to the shared run reader for symbol properties; how it changes
        // the reading happens inside that reader.
        var delta = RunPropertiesDelta.Read(runProperties, theme, themeColors, true);
        var result = new NumberingLevelRunProperties
        {
            FontFamily = delta.FontFamily,
            EastAsianFontFamily = delta.EastAsianFontFamily,
            ComplexScriptFontFamily = delta.ComplexScriptFontFamily,
            FontHint = delta.FontHint,
            FontSize = delta.FontSize,
            Bold = delta.Bold,
            Italic = delta.Italic,
            Caps = delta.Caps,
            SmallCaps = delta.SmallCaps,
            Underline = delta.Underline,
            Strikethrough = delta.Strikethrough,
            DoubleStrikethrough = delta.DoubleStrikethrough,
            Vanish = delta.Vanish,
            Color = delta.Color,
            ColorSpecified = delta.ColorSpecified,
            HighlightColor = delta.HighlightSpecified ? delta.HighlightColor : null,
            HighlightSpecified = delta.HighlightSpecified,
            ShadingColor = delta.ShadingColor,
            CharacterSpacing = delta.CharacterSpacing,
            CharacterScale = delta.CharacterScale,
            VerticalPositionPoints = delta.VerticalPositionPoints,
            VertAlign = delta.VertAlign,
            BoldComplexScript = delta.BoldComplexScript,
            ItalicComplexScript = delta.ItalicComplexScript,
            FontSizeComplexScript = delta.FontSizeComplexScript,
        };
        // An empty result becomes null, so a w:rPr with nothing readable behaves the same as
        // having no w:rPr at all.
        return result.IsEmpty ? null : result;
    }

    // Ordinal and cardinal text formats are supported only when the default language is English.
    private static bool IsEnglish(Styles? styles)
    {
        var defaultLanguage = SettingsReader.ReadDefaultLanguage(styles);
        // The match is case-insensitive: "en", "EN-gb" and "en_US" all count, but "eng" does not.
        return defaultLanguage is not null
            && (defaultLanguage.Equals("en", StringComparison.OrdinalIgnoreCase)
                || defaultLanguage.StartsWith("en-", StringComparison.OrdinalIgnoreCase)
                || defaultLanguage.StartsWith("en_", StringComparison.OrdinalIgnoreCase));
    }

    // An absent @w:val reads as decimal; ordinal and cardinal text need an English default
    // language; any other value is unsupported.
    private static NumberFormat ParseFormat(string? value, bool legalNumberingDefault) => value switch
    {
        null => NumberFormat.Decimal,
        "decimal" => NumberFormat.Decimal,
        "decimalZero" => NumberFormat.DecimalZero,
        "lowerLetter" => NumberFormat.LowerLetter,
        "upperLetter" => NumberFormat.UpperLetter,
        "lowerRoman" => NumberFormat.LowerRoman,
        "upperRoman" => NumberFormat.UpperRoman,
        "bullet" => NumberFormat.Bullet,
        "none" => NumberFormat.None,
        "japaneseCounting" or "chineseCounting" => NumberFormat.JapaneseCounting,
        "ideographDigital" => NumberFormat.IdeographDigital,
        "ideographTraditional" => NumberFormat.IdeographTraditional,
        "ideographZodiac" => NumberFormat.IdeographZodiac,
        "decimalEnclosedParen" => NumberFormat.DecimalEnclosedParen,
        "decimalEnclosedCircle" or "decimalEnclosedCircleChinese" => NumberFormat.DecimalEnclosedCircle,
        "decimalFullWidth" or "decimalFullWidth2" => NumberFormat.DecimalFullWidth,
        "taiwaneseCountingThousand" => NumberFormat.TaiwaneseCountingThousand,
        "hex" => NumberFormat.Hex,
        "chicago" => NumberFormat.Chicago,
        "arabicAbjad" => NumberFormat.ArabicAbjad,
        "hebrew1" => NumberFormat.Hebrew1,
        "hebrew2" => NumberFormat.Hebrew2,
        "russianLower" => NumberFormat.RussianLower,
        "russianUpper" => NumberFormat.RussianUpper,
        "ordinal" when legalNumberingDefault => NumberFormat.Ordinal,
        "ordinalText" when legalNumberingDefault => NumberFormat.OrdinalText,
        "cardinalText" when legalNumberingDefault => NumberFormat.CardinalText,
        _ => NumberFormat.Unsupported,
    };

    private static NumberAlignment ParseAlignment(string? value) => value switch
    {
        "right" or "end" => NumberAlignment.Right,
        "center" => NumberAlignment.Center,
        _ => NumberAlignment.Left,
    };

    private static LevelSuffix ParseSuffix(string? value) => value switch
    {
        "space" => LevelSuffix.Space,
        "nothing" => LevelSuffix.Nothing,
        _ => LevelSuffix.Tab,
    };
}
