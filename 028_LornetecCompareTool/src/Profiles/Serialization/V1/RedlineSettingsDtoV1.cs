using System;
using System.Diagnostics.CodeAnalysis;

// ReSharper disable InconsistentNaming, IdentifierTypo

namespace Lornetec.CompareTool.Profiles.Serialization.V1
{
    /// <summary>
    /// Holds only the revised-line mark. A null Mark means no mark was stored in the profile.
    /// </summary>
    [Serializable]
    public class RedlineRevisedLineStyleDtoV1
    {
        /// <summary>
        /// Specifies what type of vertical line markup to set for a given image (bars, vertical lines, etc.)
        /// VBA documentation: https://learn.microsoft.com/en-us/office/vba/api/word.wdrevisedlinemark
        /// </summary>
        public WordMarkupRevisedLineMarkDtoV1? Mark { get; init; }
    }

    /// <summary>
    /// None of these members has a default value, so a profile whose JSON omits a style loads with
    /// that member as null. Callers must check each member for null before reading its nested
    /// options. The text styles and cell styles are separate types, because cells carry a highlight
    /// and a Word cell colour instead of text decorations.
    /// </summary>
    [Serializable]
    public class RedlineSettingsDtoV1
    {
        /// <summary>
        /// Settings for text deletions.
        /// </summary>
        public RedlineTextStyleDtoV1 TextDeletion { get; init; }

        /// <summary>
        /// Settings for text insertions.
        /// </summary>
        public RedlineTextStyleDtoV1 TextInsertion { get; init; }

        /// <summary>
        /// Settings for moved text, source.
        /// </summary>
        public RedlineTextStyleDtoV1 TextMoveFrom { get; init; }

        /// <summary>
        /// Settings for moved text, destination.
        /// </summary>
        public RedlineTextStyleDtoV1 TextMoveTo { get; init; }

        /// <summary>
        /// Settings for table cells deletions.
        /// </summary>
        public RedlineHighlightStyleDtoV1 CellDelete { get; init; }

        /// <summary>
        /// Settings for table cells insertions.
        /// </summary>
        public RedlineHighlightStyleDtoV1 CellInsert { get; init; }

        /// <summary>
        /// Settings for table cells merged cells.
        /// </summary>
        public RedlineHighlightStyleDtoV1 CellMerge { get; init; }

        /// <summary>
        /// Settings for table cells split cells.
        /// </summary>
        public RedlineHighlightStyleDtoV1 CellSplit { get; init; }

        /// <summary>
        /// Style of the line mark that flags a revised line. It may be null when an older or
        /// partial profile leaves it out.
        /// </summary>
        public RedlineRevisedLineStyleDtoV1 RevisedLine { get; init; }

    }
}
