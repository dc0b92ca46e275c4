/*
 * Mirrors a common settings RedlineTextStyle as a serialisable set of underline, strikethrough,
 * highlight colour and text colour. From copies the four values across one to one. The JSON
 * attributes decide how each value is written: the two enums go through
 * CamelCaseStringEnumConverter and the two colours through ColorToHexConverter.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using Lornetec.Docx.Common.Settings;
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.Docx.ChangeList.Json.DTO.MarkupScheme
{
    /// <summary>
    /// Represents the textual representation of a redline settings.
    /// </summary>
    [Serializable]
    public sealed class RedlineTextStyleDto
    {
        [JsonConverter(typeof(CamelCaseStringEnumConverter))]
        public required UnderlineStyle Underline { get; init; }

        [JsonConverter(typeof(CamelCaseStringEnumConverter))]
        public required StrikethroughStyle Strikethrough { get; init; }

        [JsonConverter(typeof(ColorToHexConverter))]
        public required Color? HighlightColor { get; init; }

        [JsonConverter(typeof(ColorToHexConverter))]
        public required Color? TextColor { get; init; }

        public static RedlineTextStyleDto From(RedlineTextStyle redlineTextStyle)
        {
            // All four members are required, so this initializer must set each of them or the code
            // does not compile. The source property HighlightColour feeds HighlightColor.
            var redlineTextStyleDto = new RedlineTextStyleDto()
            {
                Underline = redlineTextStyle.Underline,
                Strikethrough = redlineTextStyle.Strikethrough,
                HighlightColor = redlineTextStyle.HighlightColour,
                TextColor = redlineTextStyle.TextColor,
            };
            return redlineTextStyleDto;
        }
    }
}
