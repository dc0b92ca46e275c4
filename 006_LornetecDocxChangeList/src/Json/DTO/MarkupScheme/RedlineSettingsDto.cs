using System;

namespace Lornetec.Docx.ChangeList.Json.DTO.MarkupScheme
{
    /// <summary>
    /// The settings that will be applied for redline styles.
    /// </summary>
    [Serializable]
    public sealed class RedlineSettingsDto
    {
        /// <summary>
        /// Gets or sets the deleted text style.
        /// </summary>
        public required RedlineTextStyleDto TextDeletion { get; init; }

        /// <summary>
        /// Gets or sets the inserted text style.
        /// </summary>
        public required RedlineTextStyleDto TextInsertion { get; init; }

        /// <summary>
        /// Gets or sets the moved text from style.
        /// </summary>
        public required RedlineTextStyleDto TextMoveFrom { get; init; }

        /// <summary>
        /// Gets or sets the moved text to style.
        /// </summary>
        public required RedlineTextStyleDto TextMoveTo { get; init; }

        /// <summary>
        /// Gets or sets the deleted cell style.
        /// </summary>
        public required RedlineHighlightStyleDto CellDelete { get; init; }

        /// <summary>
        /// Gets or sets the inserted cell style.
        /// </summary>
        public required RedlineHighlightStyleDto CellInsert { get; init; }

        /// <summary>
        /// Gets or sets the merged cell style.
        /// </summary>
        public required RedlineHighlightStyleDto CellMerge { get; init; }

        /// <summary>
        /// Gets or sets the split cell style.
        /// </summary>
        public required RedlineHighlightStyleDto CellSplit { get; init; }
    }

    /// <summary>
    /// Converts the full set of redline styles in one step. The four text change kinds and the four
    /// cell change kinds each map to their own DTO.
    /// </summary>
    public static class RedlineSettingsDroExtensions
    {
        /// <summary>
        /// Every property of RedlineSettingsDto is required, so all eight must be set here. Adding
        /// a style to the settings means adding both a DTO property and a line here.
        /// </summary>
        public static RedlineSettingsDto ToDto(this Lornetec.Docx.Common.Settings.RedlineSettings redlineSettings)
        {
            // Each text style goes through RedlineTextStyleDto.From and each cell style through
            // RedlineHighlightStyleDto.From, matching the DTO property types.
            var redlineSettingsDto = new RedlineSettingsDto()
            {
                TextDeletion = RedlineTextStyleDto.From(redlineSettings.TextDeletion),
                TextInsertion = RedlineTextStyleDto.From(redlineSettings.TextInsertion),
                TextMoveFrom = RedlineTextStyleDto.From(redlineSettings.TextMoveFrom),
                TextMoveTo = RedlineTextStyleDto.From(redlineSettings.TextMoveTo),
                CellDelete = RedlineHighlightStyleDto.From(redlineSettings.CellDelete),
                CellInsert = RedlineHighlightStyleDto.From(redlineSettings.CellInsert),
                CellMerge = RedlineHighlightStyleDto.From(redlineSettings.CellMerge),
                CellSplit = RedlineHighlightStyleDto.From(redlineSettings.CellSplit),
            };
            // Text styles and cell styles are separate because cells carry only a highlight
            // colour.
            return redlineSettingsDto;
        }
    }
}
