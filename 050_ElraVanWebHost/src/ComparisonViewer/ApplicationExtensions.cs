/*
 * Defines plain data holders for status tags and inline markup styles, plus a parser that turns a
 * JSON array into validated status tags. ParseJsonString reads each element's color, label and
 * optional shortcut, and keeps only entries with a six-digit hex color and a non-blank label. It
 * trims labels and drops later entries that repeat a label. InlineMarkupScheme fills every style
 * slot the caller leaves null with an empty style object, so none of its properties start out
 * null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElraVan.WebHost.ComparisonViewer
{
    /// <summary>
    /// Color and Label are stored exactly as passed; validation happens only in ParseJsonString,
    /// not here.
    /// </summary>
    public class StatusTag : IStatusTag
    {
        public string Color { get; set; }
        public string Label { get; set; }
        public string? Shortcut { get; set; }

        public StatusTag(string color, string label, string? shortcut = null)
        {
            Color = color;
            Label = label;
            Shortcut = shortcut;
        }
    }
    
    public class CustomStatusTagsHelper
    {
        public static List<IStatusTag> ParseJsonString(string jsonString)
        {
            var result = new List<IStatusTag>();
            
            // Null and empty input return the empty list without parsing. Whitespace-only or
            // non-array text goes on to JArray.Parse, fails there, and ends in the JsonException
            // handler, which also returns the list empty.
            if (string.IsNullOrEmpty(jsonString))
            {
                return result;
            }

            try
            {
                var jsonArray = JArray.Parse(jsonString);
                // Uniqueness is checked on the trimmed label with the default case-sensitive
                // comparer. So " Alpha" and "Alpha" collide and only the first is kept, while
                // "alpha" becomes a separate tag.
                var seenLabels = new HashSet<string>();
                // The pattern is anchored at both ends: it accepts #1a2B3c and rejects #abc,
                // #12345678 and values without the leading #.
                var hexColorPattern = new System.Text.RegularExpressions.Regex("^#[0-9A-Fa-f]{6}$");
                
                foreach (var item in jsonArray)
                {
                    // This try covers one element at a time. If an element is not an object, for
                    // example a bare number, reading a key from it throws and only that element is
                    // skipped; tags already collected are kept.
                    try
                    {
                        var color = item.Value<string>("color");
                        var label = item.Value<string>("label");
                        // The shortcut is not validated, and a missing key leaves it null.
                        var shortcut = item.Value<string?>("shortcut");

                        // Validate color and label
                        if (color != null && 
                            hexColorPattern.IsMatch(color) && 
                            label != null && 
                            !string.IsNullOrWhiteSpace(label))
                        {
                            // For example, [{"color":"#FF0000","label":" Done
                            // "},{"color":"#00FF00","label":"Done"}] yields one tag, labelled Done
                            // with color #FF0000, because the second entry's label repeats the
                            // trimmed first.
                            label = label.Trim();
                            
                            // Only add if label hasn't been seen before (deduplication)
                            if (seenLabels.Add(label))
                            {
                                var tag = new StatusTag(color, label, shortcut);
                                result.Add(tag);
                            }
                        }
                    }
                    catch
                    {
                        // Skip invalid items without throwing
                    }
                }
            }
            catch (JsonException)
            {
                // Return empty list for invalid JSON
                return result;
            }

            return result;
        }
    }
    
    public class InlineMarkupSchemeCellStyle : IInlineMarkupSchemeCellStyle
    {
        public string? HighlightColor { get; set; }
        
        public InlineMarkupSchemeCellStyle(string? highlightColor = null)
        {
            HighlightColor = highlightColor;
        }
    }

    /// <summary>
    /// Every member is optional and defaults to null, so the parameterless form is a style with
    /// nothing set.
    /// </summary>
    public class InlineMarkupSchemeTextStyle : IInlineMarkupSchemeTextStyle
    {
        public string? HighlightColor { get; set; }
        public EInlineMarkupSchemeTextStyleStrikethrough? Strikethrough { get; set; }
        public string? TextColor { get; set; }
        public EInlineMarkupSchemeTextStyleUnderline? Underline { get; set; }
        public EInlineMarkupSchemeTextStyleEmphasis? Emphasis { get; set; }
        public EInlineMarkupSchemeTextStyleWeight? Weight { get; set; }
        
        public InlineMarkupSchemeTextStyle(string? highlightColor = null,
            EInlineMarkupSchemeTextStyleStrikethrough? strikethrough = null, 
            string? textColor = null,
            EInlineMarkupSchemeTextStyleUnderline? underline = null, 
            EInlineMarkupSchemeTextStyleEmphasis? emphasis = null, 
            EInlineMarkupSchemeTextStyleWeight? weight = null)
        {
            HighlightColor = highlightColor;
            Strikethrough = strikethrough;
            TextColor = textColor;
            Underline = underline;
            Emphasis = emphasis;
            Weight = weight;
        }
    }
    
    public class InlineMarkupScheme : IInlineMarkupScheme
    {
        public IInlineMarkupSchemeCellStyle CellDelete { get; set; }
        public IInlineMarkupSchemeCellStyle CellInsert { get; set; }
        public IInlineMarkupSchemeCellStyle CellMerge { get; set; }
        public IInlineMarkupSchemeTextStyle CellModified { get; set; }
        public IInlineMarkupSchemeCellStyle CellSplit { get; set; }
        public IInlineMarkupSchemeCellStyle ColumnDeleted { get; set; }
        public IInlineMarkupSchemeCellStyle ColumnInserted { get; set; }
        public IInlineMarkupSchemeCellStyle RowDeleted { get; set; }
        public IInlineMarkupSchemeCellStyle RowInserted { get; set; }
        public IInlineMarkupSchemeTextStyle TextDeletion { get; set; }
        public IInlineMarkupSchemeTextStyle TextInsertion { get; set; }
        public IInlineMarkupSchemeTextStyle TextMoveFrom { get; set; }
        public IInlineMarkupSchemeTextStyle TextMoveTo { get; set; }
        
        /// <summary>
        /// The parameter order differs from the property order, and cellModified takes a text style
        /// rather than a cell style. Positional callers must follow this signature.
        /// </summary>
        public InlineMarkupScheme(IInlineMarkupSchemeTextStyle? textDeletion = null,
            IInlineMarkupSchemeTextStyle? textInsertion = null, 
            IInlineMarkupSchemeTextStyle? textMoveFrom = null,
            IInlineMarkupSchemeTextStyle? textMoveTo = null, 
            IInlineMarkupSchemeCellStyle? cellDelete = null, 
            IInlineMarkupSchemeCellStyle? cellInsert = null, 
            IInlineMarkupSchemeCellStyle? cellMerge = null,
            IInlineMarkupSchemeCellStyle? cellSplit = null, 
            IInlineMarkupSchemeTextStyle? cellModified = null, 
            IInlineMarkupSchemeCellStyle? columnDeleted = null, 
            IInlineMarkupSchemeCellStyle? columnInserted = null, 
            IInlineMarkupSchemeCellStyle? rowDeleted = null, 
            IInlineMarkupSchemeCellStyle? rowInserted = null)
        {
            // Each null argument gets its own new empty style, so no two slots share an object and
            // changing one slot's style leaves the others untouched.
            TextDeletion = textDeletion ?? new InlineMarkupSchemeTextStyle();
            TextInsertion = textInsertion ?? new InlineMarkupSchemeTextStyle();
            TextMoveFrom = textMoveFrom ?? new InlineMarkupSchemeTextStyle();
            TextMoveTo = textMoveTo ?? new InlineMarkupSchemeTextStyle();
            CellDelete = cellDelete ?? new InlineMarkupSchemeCellStyle();
            CellInsert = cellInsert ?? new InlineMarkupSchemeCellStyle();
            CellMerge = cellMerge ?? new InlineMarkupSchemeCellStyle();
            CellSplit = cellSplit ?? new InlineMarkupSchemeCellStyle();
            CellModified = cellModified ?? new InlineMarkupSchemeTextStyle();
            ColumnDeleted = columnDeleted ?? new InlineMarkupSchemeCellStyle();
            ColumnInserted = columnInserted ?? new InlineMarkupSchemeCellStyle();
            RowDeleted = rowDeleted ?? new InlineMarkupSchemeCellStyle();
            RowInserted = rowInserted ?? new InlineMarkupSchemeCellStyle();
        }
    }
}
