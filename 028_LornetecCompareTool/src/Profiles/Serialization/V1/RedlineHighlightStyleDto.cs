/*
 * Converts a redline highlight style to and from its stored V1 form.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Lornetec.Docx.Common.Settings;

namespace Lornetec.CompareTool.Profiles.Serialization.V1
{
    [Serializable]
    [SuppressMessage("ReSharper", "PropertyCanBeMadeInitOnly.Global")]
    [SuppressMessage("ReSharper", "MemberCanBeInternal")]
    public class RedlineHighlightStyleDto
    {
        public Color? HighlightColor { get; init; }
        public TableCellColorPalette? WordApiCellColour { get; init; }


        /// <summary>
        /// Stores the colour and also a Word table palette colour derived from it by
        /// ToTablePaletteColor.
        /// </summary>
        public static RedlineHighlightStyleDto From(RedlineHighlightStyle redlineHighlightStyle)
        {
            return new RedlineHighlightStyleDto
            {
                HighlightColor = redlineHighlightStyle.HighlightColor,
                WordApiCellColour = redlineHighlightStyle.HighlightColor.ToTablePaletteColor(),
            };
        }

        /// <summary>
        /// Only HighlightColor is read back, and WordApiCellColour is ignored. A missing colour
        /// becomes Color.Empty instead of a default value.
        /// </summary>
        public RedlineHighlightStyle ToRedlineHighlightStyle()
        {
            return new RedlineHighlightStyle
            {
                HighlightColor = HighlightColor ?? System.Drawing.Color.Empty,
            };
        }
    }
}
