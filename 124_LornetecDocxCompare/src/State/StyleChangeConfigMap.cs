/*
 * Decides whether a change in a given style property should be reported. It sorts the property
 * into a category and reads that category's setting from the comparison config.
 */
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Format.Styles;

namespace Lornetec.Docx.Compare.State;

internal class StyleChangeConfigMap
{
    private readonly DocxCompareConfig _options;

    public StyleChangeConfigMap(DocxCompareConfig options)
    {
        _options = options;
    }

    /// <summary>
    /// Checks run in order and the first match wins. Numbering follows its own flag, and any
    /// property not listed falls under Miscellaneous.
    /// </summary>
    public bool ShouldShow<T>(T property) where T : StyleProperty
    {
        if (property is NumPr)
        {
            return _options.CompareBulletsAndNumbering;
        }

        if (property is RFonts or Sz or SzCs or Color)
        {
            return _options.StyleChanges.FontChanges == StyleChangeState.Show;
        }

        if (property is Bold or BoldComplexScript or Italic or ItalicComplexScript or Underline or Strike or Dstrike or Caps or SmallCaps or Highlight or Em or Outline)
        {
            return _options.StyleChanges.TextStyling == StyleChangeState.Show;
        }

        if (property is Indent or Justification or TextAlignment or VertAlign)
        {
            return _options.StyleChanges.LayoutChanges == StyleChangeState.Show;
        }

        return _options.StyleChanges.Miscellaneous == StyleChangeState.Show;
    }
}
