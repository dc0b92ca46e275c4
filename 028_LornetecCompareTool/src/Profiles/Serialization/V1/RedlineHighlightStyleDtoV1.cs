using System;
using System.Drawing;

namespace Lornetec.CompareTool.Profiles.Serialization.V1
{
    /// <summary>
    /// Serializable representation of options for how non-text edits are marked up in redlines.
    /// </summary>
    [Serializable]
    public class RedlineHighlightStyleDtoV1
    {
        /// <summary>
        /// The highlight color to apply, if any.
        /// </summary>
        public Color? HighlightColor { get; init; }

        ///<summary>
        /// Specifies a TableCellColor value that specifies what highlight colour will be used for
        /// highlight shape redlines in Word tables.
        /// VBA documentation: https://learn.microsoft.com/en-us/office/vba/api/word.tablecellcolor
        /// </summary>
        public TableCellColorPaletteDtoV1? WordApiCellColour { get; init; }
    }
}
