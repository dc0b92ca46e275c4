/*
 * Caches effective paragraph and run formatting in two stages. The first stage stores the result
 * computed from styles, table style and numbering without direct formatting, under a key built
 * from the content's table ancestry and style ids. The second stage stores that base with the
 * content's own direct properties layered on top, under the same key paired with the direct
 * property set. Each lookup fills the first stage before reading the second, so the base
 * computation runs once per distinct key. Entries are never removed while the cache lives.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Numbering;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;


namespace Lornetec.Docx.Model.Styles;

public class EffectiveStyleCache
{
    /// <summary>
    /// First stage, keyed by context only: two paragraphs in tables with the same table style, the
    /// same pStyle and the same numPr share one entry, so the builder runs once for both.
    /// </summary>
    private readonly Dictionary<EffectiveParagraphPropertiesKey, ParagraphProperties> _paragraphProperties = new Dictionary<EffectiveParagraphPropertiesKey, ParagraphProperties>();

    /// <summary>
    /// Second stage: the context key plus the direct properties, so paragraphs that differ only in
    /// direct formatting get separate entries while reusing one first-stage base.
    /// </summary>
    private readonly
        Dictionary<(ParagraphProperties Direct, EffectiveParagraphPropertiesKey Key), ParagraphProperties>
        _withDirectParagraphProperties = new Dictionary<(ParagraphProperties Direct, EffectiveParagraphPropertiesKey Key), ParagraphProperties>();

    private readonly Dictionary<EffectiveRunPropertiesKey, RunProperties> _runProperties = new Dictionary<EffectiveRunPropertiesKey, RunProperties>();

    private readonly
        Dictionary<(RunProperties Direct, EffectiveRunPropertiesKey Key), RunProperties>
        _withDirectRunProperties = new Dictionary<(RunProperties Direct, EffectiveRunPropertiesKey Key), RunProperties>();

    private readonly NumberingPart? _numberingPart;
    /// <summary>
    /// May be null; the paragraph lookup returns the empty set early only when this is null.
    /// </summary>
    private readonly StylesPart? _stylesPart;


    internal EffectiveStyleCache(StylesPart? stylesPart, NumberingPart? numberingPart)
    {
        _stylesPart = stylesPart;
        _numberingPart = numberingPart;
    }


    public ParagraphProperties GetEffectiveParagraphProperties(Paragraph paragraph)
    {
        // A paragraph with no direct properties and no revision in a document without styles gets
        // the empty set, as no default or table style can give it any.
        if (paragraph.Style.IsEmpty && _stylesPart is null)
            return ParagraphProperties.Empty;

        // Direct properties are left out of this key so one base result can serve many
        // direct-formatting variants.
        var key = EffectiveParagraphPropertiesKey.FromParagraph(paragraph);

        if (!_paragraphProperties.TryGetValue(key, out var effectiveProps))
        {
            effectiveProps =
                EffectiveStyleBuilder.GetEffectiveParagraphPropertiesBeforeDirectStyling(paragraph, _stylesPart,
                    _numberingPart);

            _paragraphProperties.Add(key, effectiveProps);
        }

        var direct = paragraph.Style.Properties;
        var key2 = (Direct: direct, key);

        if (_withDirectParagraphProperties.TryGetValue(key2, out var withDirect))
            return withDirect;

        // Direct formatting is layered over the base only on a second-stage miss.
        withDirect = EffectiveStyleBuilder.ApplyDirectStyling(effectiveProps, direct, _stylesPart);
        _withDirectParagraphProperties.Add(key2, withDirect);

        return withDirect;
    }


    public RunProperties GetEffectiveRunProperties(IStyledRunContent runContent)
    {
        // Unlike the paragraph path there is no early return when the document has no styles, so a
        // first-stage miss always reaches the builder.
        var key = EffectiveRunPropertiesKey.FromStyledRunContent(runContent);

        if (!_runProperties.TryGetValue(key, out var effectiveProps))
        {
            effectiveProps = EffectiveStyleBuilder.GetEffectiveRunPropertiesBeforeDirectStyling(runContent, _stylesPart);
            _runProperties.Add(key, effectiveProps);
        }

        var direct = runContent.Style.Properties;
        var key2 = (Direct: direct, key);

        if (_withDirectRunProperties.TryGetValue(key2, out var withDirect))
            return withDirect;

        withDirect = EffectiveStyleBuilder.ApplyDirectStyling(effectiveProps, direct, _stylesPart);
        _withDirectRunProperties.Add(key2, withDirect);

        return withDirect;
    }


    /// <summary>
    /// Gets the effective paragraph properties for a style ID alone.
    /// </summary>
    public ParagraphProperties GetEffectiveParagraphPropertiesForStyle(string styleId)
    {
        // This key equals the one FromParagraph builds for a paragraph outside any table with the
        // same pStyle and no numPr. That paragraph's base result and this style result therefore
        // share one dictionary entry, whichever is computed first.
        var key = new EffectiveParagraphPropertiesKey(InTable: false, TableStyleId: null, PStyleId: styleId,
            NumPr: null);

        if (!_paragraphProperties.TryGetValue(key, out var effectiveProps))
        {
            effectiveProps = EffectiveStyleBuilder.GetEffectiveParagraphPropertiesForStyle(styleId, _stylesPart,
                _numberingPart);
            _paragraphProperties.Add(key, effectiveProps);
        }

        return effectiveProps;
    }


    /// <summary>
    /// Gets the effective run properties for a style ID alone.
    /// </summary>
    public RunProperties GetEffectiveRunPropertiesForStyle(string styleId)
    {
        // This key matches a run with this rStyle that has no table or paragraph ancestor, so the
        // two share one first-stage entry.
        var key = new EffectiveRunPropertiesKey(InTable: false, TableStyleId: null, InParagraph: false, PStyleId: null,
            RStyleId: styleId);

        if (!_runProperties.TryGetValue(key, out var effectiveProps))
        {
            effectiveProps = EffectiveStyleBuilder.GetEffectiveRunPropertiesForStyle(styleId, _stylesPart);
            _runProperties.Add(key, effectiveProps);
        }

        return effectiveProps;
    }
}


internal readonly record struct EffectiveParagraphPropertiesKey(bool InTable, string? TableStyleId,
    string? PStyleId, NumPr? NumPr)
{
    public static EffectiveParagraphPropertiesKey FromParagraph(Paragraph paragraph)
    {
        // Only the first Table returned by Ancestors decides InTable and the table style id.
        var table = paragraph.Ancestors<Table>().FirstOrDefault();
        var tableStyleId = table?.Style.Properties.TblStyle;
        var pStyleId = paragraph.Style.Properties.PStyle;
        var numPr = paragraph.Style.Properties.GetValueOrDefault<NumPr>();

        return new EffectiveParagraphPropertiesKey(
            InTable: table != null,
            TableStyleId: tableStyleId,
            PStyleId: pStyleId,
            NumPr: numPr);
    }
}


internal readonly record struct EffectiveRunPropertiesKey(bool InTable, string? TableStyleId,
    bool InParagraph, string? PStyleId, string? RStyleId)
{
    public static EffectiveRunPropertiesKey FromStyledRunContent(IStyledRunContent runContent)
    {
        var table = runContent.Ancestors<Table>().FirstOrDefault();
        var tableStyleId = table?.Style.Properties.TblStyle;
        // A run with no Paragraph ancestor gets InParagraph false and a null PStyleId.
        var paragraph = runContent.Ancestors<Paragraph>().FirstOrDefault();
        var pStyleId = paragraph?.Style.Properties.PStyle;
        var rStyleId = runContent.Style.Properties.RStyle;

        return new EffectiveRunPropertiesKey(
            InTable: table != null,
            TableStyleId: tableStyleId,
            InParagraph: paragraph != null,
            PStyleId: pStyleId,
            RStyleId: rStyleId);
    }
}
