/*
 * Rewrites the page-number fields (Page, NumPages, SectionPages) in document blocks so their
 * result text shows the current page's numbers. Paragraph inlines are scanned in order, and each
 * such field start is paired with its end by nesting depth. The result inlines between the two
 * markers are replaced by a single text run holding the formatted number. Tables are walked
 * through rows, cells and nested blocks, and each level reuses its original object when
 * ReferenceEquals finds the rewritten list unchanged.
 */
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Parsing;

namespace Lornetec.Docx.Layout.Engine;

internal readonly record struct PageFieldContext(
    int PageNumber,
    int TotalPages,
    NumberFormat? Format = null)
{
    /// <summary>
    /// Defaults to TotalPages unless set through init, so a context built from the two counts alone
    /// reports section pages equal to total pages.
    /// </summary>
    public int SectionPages { get; init; } = TotalPages;
}

internal static class FieldSubstitution
{
    /// <summary>
    /// A null or empty list is returned as it is.
    /// </summary>
    public static IReadOnlyList<DocumentBlock> SubstituteFields(
        IReadOnlyList<DocumentBlock> blocks,
        PageFieldContext context)
        => blocks is { Count: > 0 } ? FrameRewrite.List(blocks, block => SubstituteFields(block, context)) : blocks;

    public static bool ContainsPageField(IReadOnlyList<DocumentBlock> blocks)
        => blocks is { Count: > 0 } && blocks.Any(static block => BlockContainsPageField(block));

    /// <summary>
    /// Tables are searched through every cell's nested blocks; block kinds other than paragraphs
    /// and tables never count as containing a page field.
    /// </summary>
    private static bool BlockContainsPageField(DocumentBlock block)
        => block is ParagraphModel paragraph
            ? ContainsPageField(paragraph)
            : block is TableModel table && table.Rows.Any(static row => row.Cells.Any(static cell => cell.Blocks.Any(
                static nested => BlockContainsPageField(nested))));

    /// <summary>
    /// Counts only TextRun characters, including those in nested table cells; other inlines add
    /// zero, and a null or empty list gives 0.
    /// </summary>
    public static int SubstitutedTextLength(IReadOnlyList<DocumentBlock> blocks)
        => blocks is { Count: > 0 } ? blocks.Sum(static block => BlockTextLength(block)) : 0;

    private static int BlockTextLength(DocumentBlock block)
        => block is ParagraphModel paragraph
            ? paragraph.Inlines.Sum(static inline => inline is TextRun text ? text.Text.Length : 0)
            : block is TableModel table ? table.Rows.Sum(static row => row.Cells.Sum(static cell => cell.Blocks.Sum(
                static nested => BlockTextLength(nested)))) : 0;

    public static bool ContainsPageField(ParagraphModel paragraph)
        => paragraph.Inlines.Any(static inline => inline is FieldStartModel { Kind: FieldKind.Page or FieldKind.NumPages or FieldKind.SectionPages });

    public static DocumentBlock SubstituteFields(DocumentBlock block, PageFieldContext context) => block switch
    {
        ParagraphModel paragraph => SubstituteFields(paragraph, context),
        TableModel table => SubstituteFields(table, context),
        _ => block
    };

    private static ParagraphModel SubstituteFields(ParagraphModel paragraph, PageFieldContext context)
    {
        var inlines = SubstituteFields(paragraph.Inlines, context, null);
        return ReferenceEquals(inlines, paragraph.Inlines) ? paragraph : paragraph with { Inlines = inlines };
    }

    private static TableModel SubstituteFields(TableModel table, PageFieldContext context)
    {
        var rows = FrameRewrite.List(table.Rows, row => SubstituteFields(row, context));
        return ReferenceEquals(rows, table.Rows) ? table : table with { Rows = rows };
    }
    private static TableRow SubstituteFields(TableRow row, PageFieldContext context)
    {
        var cells = FrameRewrite.List(row.Cells, cell => SubstituteFields(cell, context));
        return ReferenceEquals(cells, row.Cells) ? row : row with { Cells = cells };
    }
    private static TableCell SubstituteFields(TableCell cell, PageFieldContext context)
    {
        var blocks = FrameRewrite.List(cell.Blocks, nested => SubstituteFields(nested, context));
        return ReferenceEquals(blocks, cell.Blocks) ? cell : cell with { Blocks = blocks };
    }

    public static IReadOnlyList<Inline> SubstituteFields(
        IReadOnlyList<Inline> inlines,
        PageFieldContext context,
        HashSet<string>? substitutedTexts = null)
    {
        // Stays null until the first field is substituted, so a paragraph with no matching field
        // gets its original list back and callers can detect "unchanged" by reference.
        List<Inline>? updated = null;
        for (var i = 0; i < inlines.Count; i++)
        {
            if (inlines[i] is not FieldStartModel { Kind: FieldKind.Page or FieldKind.NumPages or FieldKind.SectionPages } start)
            {
                updated?.Add(inlines[i]);
                continue;
            }
            // A start with no matching end is kept as is; scanning continues with the next inline.
            if (FindMatchingFieldEnd(inlines, i) is not { } end)
            {
                updated?.Add(start);
                continue;
            }

            // On the first substitution, copy the inlines already passed so the new list keeps
            // them.
            updated ??= inlines.Take(i).ToList();
            updated.Add(start);
            // Page uses PageNumber, SectionPages uses SectionPages and NumPages uses TotalPages;
            // only Page falls back to the context's format.
            updated.Add(MaterializeFieldResult(
                inlines,
                i,
                end,
                start,
                FormatFieldNumber(
                    start.Instruction,
                    start.Kind == FieldKind.Page ? context.PageNumber :
                    start.Kind == FieldKind.SectionPages ? context.SectionPages : context.TotalPages,
                    start.Kind == FieldKind.Page ? context.Format : null)));
            // MaterializeFieldResult always returns a TextRun, so the last TextRun in the list is
            // the one just added.
            substitutedTexts?.Add(updated.OfType<TextRun>().Last().Text);
            updated.Add(inlines[end]);
            // Jumping to the end marker drops every old result inline, including any nested
            // fields, and i++ then moves past the end marker.
            i = end;
        }
        return updated ?? inlines;
    }

    private static TextRun MaterializeFieldResult(
        IReadOnlyList<Inline> inlines,
        int start,
        int end,
        FieldStartModel marker,
        string value)
    {
        // The cached run's properties are kept only when a cached run exists and the instruction
        // has the merge-format switch; otherwise the marker's UpdatedResultProperties apply.
        var cached = CachedResult(inlines, start, end);
        var properties = cached is null
            || !FieldInstructionParser.HasMergeFormat(marker.Instruction)
                ? marker.UpdatedResultProperties : cached.Properties;

        // Copying the cached run keeps its other members but clears PageRef.
        return cached is null
            ? new(value, properties) { SourcePath = marker.SourcePath, Revision = marker.Revision, BidiScope = marker.BidiScope }
            : cached with
              { Text = value, Properties = properties, SourcePath = marker.SourcePath, PageRef = null };
    }

    /// <summary>
    /// Returns the first TextRun between the markers, even when it sits inside a nested field.
    /// </summary>
    private static TextRun? CachedResult(IReadOnlyList<Inline> inlines, int start, int end)
    {
        for (var index = start + 1; index < end; index++)
        {
            if (inlines[index] is TextRun text)
                return text;
        }
        return null;
    }

    internal static string FormatFieldNumber(string instruction, int value, NumberFormat? fallbackFormat)
    {
        var switchValue = FieldInstructionParser.NumericFormatSwitch(instruction);
        var explicitFormat = ExplicitFormat(switchValue);
        // A null fallback gives the default NumberFormat value.
        var format = explicitFormat ?? fallbackFormat.GetValueOrDefault();
        var text = OrdinalFormatter.FormatValue(format, value, new(), string.Empty);
        // Casing rules apply only to cardinal text produced from a non-empty switch.
        if (format != NumberFormat.CardinalText || switchValue is null || switchValue.Length == 0)
            return text;

        // If every letter in the switch is upper case ("CARDTEXT"), the whole text is upper-cased.
        // If only the first character is upper case ("Cardtext"), only the first character of the
        // text is capitalized.
        var solidCase = true;
        var sawLetter = false;
        foreach (var character in switchValue)
        {
            if (!char.IsLetter(character))
                continue;
            sawLetter = true;
            if (!char.IsUpper(character))
            {
                solidCase = false;
                break;
            }
        }

        if (sawLetter && solidCase)
            return text.ToUpperInvariant();
        return char.IsUpper(switchValue[0]) && text.Length > 0
        ? char.ToUpperInvariant(text[0]) + text[1..] : text;
    }

    private static NumberFormat? ExplicitFormat(string? switchValue)
    {
        if (string.IsNullOrEmpty(switchValue))
            return null;
        // The case of the first character picks the variant: "Roman" gives UpperRoman and "roman"
        // gives LowerRoman. An unknown switch gives null, so the fallback format is used.
        var upper = char.IsUpper(switchValue[0]);
        return switchValue.ToLowerInvariant() switch
        {
            "roman" => upper ? NumberFormat.UpperRoman : NumberFormat.LowerRoman,
            "alphabetic" => upper ? NumberFormat.UpperLetter : NumberFormat.LowerLetter,
            "arabic" => NumberFormat.Decimal,
            "ordinal" => NumberFormat.Ordinal,
            "cardtext" => NumberFormat.CardinalText,
            "hex" => NumberFormat.Hex,
            _ => null
        };
    }

    public static int? FindMatchingFieldEnd(IReadOnlyList<Inline> inlines, int startIndex)
    {
        // Example: with the start at 0, a start at 1 and ends at 2 and 3, depth rises to 1 at
        // index 1, falls back to 0 at 2, and index 3 is returned. If the markers are unbalanced,
        // the method returns null.
        var depth = 0;
        for (var i = startIndex + 1; i < inlines.Count; i++)
        {
            if (inlines[i] is FieldStartModel) depth++;
            else if (inlines[i] is FieldEndModel && depth-- == 0) return i;
        }
        return null;
    }
}
