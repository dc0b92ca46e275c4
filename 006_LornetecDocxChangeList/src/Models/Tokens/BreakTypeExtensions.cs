using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

/// <summary>
/// DTO conversions for break types - from <see cref="BreakType"/> to
/// <see cref="ChangeListBreakType"/>.
/// </summary>
internal static class BreakTypeExtensions
{
    /// <summary>
    /// Only Line, Page and Column are mapped here. Any other BreakType throws, so a Paragraph
    /// change-list break never comes from this conversion.
    /// </summary>
    public static ChangeListBreakType ToChangeListBreakType(this BreakType breakType) => breakType switch
    {
        BreakType.TextWrapping => ChangeListBreakType.Line,
        BreakType.Page => ChangeListBreakType.Page,
        BreakType.Column => ChangeListBreakType.Column,
        _ => throw new ArgumentOutOfRangeException(nameof(breakType))
    };
}
