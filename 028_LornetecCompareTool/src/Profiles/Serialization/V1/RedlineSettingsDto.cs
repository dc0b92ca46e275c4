/*
 * Maps the full set of redline styles between the runtime settings and the stored V1 form: four
 * text change kinds, four table cell change kinds and the revised-line mark. Writing converts
 * every section through its own DTO. Reading rebuilds each section from its DTO and uses the
 * matching default section when that DTO is null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Common.Settings;

namespace Lornetec.CompareTool.Profiles.Serialization.V1
{
    [Serializable]
    [SuppressMessage("ReSharper", "MemberCanBeInternal")]
    public class RedlineSettingsDto
    {
        public RedlineTextStyleDto? TextDeletion { get; init; }
        public RedlineTextStyleDto? TextInsertion { get; init; }
        public RedlineTextStyleDto? TextMoveFrom { get; init; }
        public RedlineTextStyleDto? TextMoveTo { get; init; }
        public RedlineHighlightStyleDto? CellDelete { get; init; }
        public RedlineHighlightStyleDto? CellInsert { get; init; }
        public RedlineHighlightStyleDto? CellMerge { get; init; }
        public RedlineHighlightStyleDto? CellSplit { get; init; }
        public RedlineRevisedLineStyleDto? RevisedLine { get; init; }


        /// <summary>
        /// Every section is filled here, so settings written by this method have no null section.
        /// </summary>
        public static RedlineSettingsDto From(RedlineSettings redlineSettings)
        {
            return new RedlineSettingsDto
            {
                TextDeletion = RedlineTextStyleDto.From(redlineSettings.TextDeletion),
                TextInsertion = RedlineTextStyleDto.From(redlineSettings.TextInsertion),
                TextMoveFrom = RedlineTextStyleDto.From(redlineSettings.TextMoveFrom),
                TextMoveTo = RedlineTextStyleDto.From(redlineSettings.TextMoveTo),
                CellDelete = RedlineHighlightStyleDto.From(redlineSettings.CellDelete),
                CellInsert = RedlineHighlightStyleDto.From(redlineSettings.CellInsert),
                CellMerge = RedlineHighlightStyleDto.From(redlineSettings.CellMerge),
                CellSplit = RedlineHighlightStyleDto.From(redlineSettings.CellSplit),
                RevisedLine = RedlineRevisedLineStyleDto.From(redlineSettings.RevisedLine),
            };
        }

        /// <summary>
        /// Defaults apply at two levels. A null section takes the whole default section, while a
        /// present text or revised-line section is given the default section to fill its own
        /// missing fields. Cell sections get no defaults, so a present cell DTO with no colour
        /// yields Color.Empty. Example: a null TextDeletion gives defaults.TextDeletion unchanged,
        /// while a CellMerge whose HighlightColor is null gives a style with Color.Empty.
        /// </summary>
        public RedlineSettings ToRedlineSettings(RedlineSettings defaults)
        {
            return new RedlineSettings
            {
                TextDeletion = TextDeletion?.ToRedlineTextStyle(defaults.TextDeletion) ?? defaults.TextDeletion,
                TextInsertion = TextInsertion?.ToRedlineTextStyle(defaults.TextInsertion) ?? defaults.TextInsertion,
                TextMoveFrom = TextMoveFrom?.ToRedlineTextStyle(defaults.TextMoveFrom) ?? defaults.TextMoveFrom,
                TextMoveTo = TextMoveTo?.ToRedlineTextStyle(defaults.TextMoveTo) ?? defaults.TextMoveTo,
                CellDelete = CellDelete?.ToRedlineHighlightStyle() ?? defaults.CellDelete,
                CellInsert = CellInsert?.ToRedlineHighlightStyle() ?? defaults.CellInsert,
                CellMerge = CellMerge?.ToRedlineHighlightStyle() ?? defaults.CellMerge,
                CellSplit = CellSplit?.ToRedlineHighlightStyle() ?? defaults.CellSplit,
                RevisedLine = RevisedLine?.ToRedlineRevisedLineStyle(defaults.RevisedLine) ?? defaults.RevisedLine,
            };
        }
    }
}
