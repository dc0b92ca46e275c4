/*
 * Holds an optional highlight colour for a redline style, copied from the common settings
 * RedlineHighlightStyle. The colour goes to JSON through ColorToHexConverter, and a null colour
 * stays null in the DTO.
 */
using System;
using System.Drawing;
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.Docx.ChangeList.Json.DTO.MarkupScheme
{
    [Serializable]
    public sealed class RedlineHighlightStyleDto
    {
        /// <summary>
        /// Set to specify a color to highlight.
        /// </summary>
        [JsonConverter(typeof(ColorToHexConverter))]
        public Color? HighlightColor { get; init; }

        /// <summary>
        /// Copies only the highlight colour. The argument is dereferenced directly, so a null style
        /// throws NullReferenceException.
        /// </summary>
        public static RedlineHighlightStyleDto From(Lornetec.Docx.Common.Settings.RedlineHighlightStyle redlineHighlightStyle)
        {
            var redlineHighlightStyleDto = new RedlineHighlightStyleDto()
            {
                HighlightColor = redlineHighlightStyle.HighlightColor,
            };
            return redlineHighlightStyleDto;
        }
    }
}
