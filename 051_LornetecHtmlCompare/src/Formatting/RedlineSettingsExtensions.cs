using System.Drawing;
using Lornetec.Docx.Common.Settings;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.Formatting;

/// <summary>
/// Helper extensions on <see cref="RedlineSettings"/>.
/// </summary>
internal static class RedlineSettingsExtensions
{
    /// <summary>
    /// Retrieves the text style to be applied to the given change type.
    /// </summary>
    /// <param name="redlineSettings">The settings to query.</param>
    /// <param name="changeType">The change type of the element.</param>
    /// <returns>The text style.</returns>
    public static RedlineTextStyle? ResolveTextStyle(this RedlineSettings redlineSettings, ChangeType changeType)
    {
        // Match yields no style; a change type outside these five throws.
        return changeType switch
        {
            ChangeType.Insertion => redlineSettings.TextInsertion,
            ChangeType.Deletion  => redlineSettings.TextDeletion,
            ChangeType.MoveFrom  => redlineSettings.TextMoveFrom,
            ChangeType.MoveTo    => redlineSettings.TextMoveTo,
            ChangeType.Match     => null,

            _ => throw new InvalidCaseException(changeType)
        };
    }

    /// <summary>
    /// Retrieves the table cell style to be applied to the given change type.
    /// </summary>
    /// <param name="redlineSettings">The settings to query.</param>
    /// <param name="changeType">The change type of the element.</param>
    /// <returns>The text style.</returns>
    public static RedlineHighlightStyle? ResolveCellStyle(this RedlineSettings redlineSettings, ChangeType changeType)
    {
        // A moved-from cell shares the deletion cell style; a moved-to cell shares the insertion cell style.
        return changeType switch
        {
            ChangeType.Insertion => redlineSettings.CellInsert,
            ChangeType.Deletion  => redlineSettings.CellDelete,
            ChangeType.MoveFrom  => redlineSettings.CellDelete,
            ChangeType.MoveTo    => redlineSettings.CellInsert,
            ChangeType.Match     => null,

            _ => throw new InvalidCaseException(changeType)
        };
    }

    /// <summary>
    /// Resolves the change type from the text style.
    /// </summary>
    /// <param name="redlineSettings">The settings to query.</param>
    /// <param name="color">The style to search for.</param>
    /// <returns>The resolved value.</returns>
    public static ChangeType ResolveChangeTypeFromTextColour(this RedlineSettings redlineSettings, Color color)
    {
        // Compare the color to the text style options
        if (redlineSettings.TextDeletion.TextColor is { } deletionColor && deletionColor.IsSameRgb(color))
        {
            // Checks run in this order and the first RGB match wins, so if two styles use the same
            // colour, the earlier one decides the type. Styles with no text colour are skipped.
            return ChangeType.Deletion;
        }

        if (redlineSettings.TextInsertion.TextColor is { } insertionColor && insertionColor.IsSameRgb(color))
        {
            return ChangeType.Insertion;
        }

        if (redlineSettings.TextMoveFrom.TextColor is { } moveFromColor && moveFromColor.IsSameRgb(color))
        {
            return ChangeType.MoveFrom;
        }

        if (redlineSettings.TextMoveTo.TextColor is { } moveToColor && moveToColor.IsSameRgb(color))
        {
            return ChangeType.MoveTo;
        }

        // Nothing is suitable
        return ChangeType.Match;
    }
}
