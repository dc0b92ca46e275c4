using System.Drawing;
using Lornetec.Docx.Common.Settings;

namespace Lornetec.Html.Compare.Formatting;

/// <summary>
/// Contains access to the composed docs settings to use for redline formatting.
/// </summary>
internal static class RedlineSettingsProvider
{
    #region Static Instance Access

    /// <summary>
    ///     Gets the settings.
    /// </summary>
    public static RedlineSettings Settings { get; } = RedlineSettings.Default with
    {
        TextDeletion = new RedlineTextStyle
        {
            TextColor = ColorTranslator.FromHtml("#B5082E"),
            Emphasis = TextEmphasis.None,
            Underline = UnderlineStyle.None,
            Strikethrough = StrikethroughStyle.SingleLine
        },

        TextInsertion = new RedlineTextStyle
        {
            TextColor = ColorTranslator.FromHtml("#376E96"),
            Emphasis = TextEmphasis.None,
            Underline = UnderlineStyle.SingleLine,
            Strikethrough = StrikethroughStyle.None
        },

        TextMoveFrom = new RedlineTextStyle
        {
            TextColor = ColorTranslator.FromHtml("#008002"),
            Emphasis = TextEmphasis.None,
            Underline = UnderlineStyle.None,
            Strikethrough = StrikethroughStyle.SingleLine
        },

        TextMoveTo = new RedlineTextStyle
        {
            TextColor = ColorTranslator.FromHtml("#008001"),
            Emphasis = TextEmphasis.None,
            Underline = UnderlineStyle.SingleLine,
            Strikethrough = StrikethroughStyle.None
        }
    };
    #endregion
}
