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
            Strikethrough = StrikethroughStyle.Character
        },

        TextInsertion = new RedlineTextStyle
        {
            TextColor = ColorTranslator.FromHtml("#376E96"),
            Underline = UnderlineStyle.Character
        },

        TextMoveFrom = new RedlineTextStyle
        {
            TextColor = ColorTranslator.FromHtml("#008002"),
            Strikethrough = StrikethroughStyle.Character
        },

        TextMoveTo = new RedlineTextStyle
        {
            TextColor = ColorTranslator.FromHtml("#008001"),
            Underline = UnderlineStyle.Character
        }
    };
    #endregion
}
