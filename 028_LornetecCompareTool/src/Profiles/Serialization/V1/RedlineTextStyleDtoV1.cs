using System;
using System.Drawing;

namespace Lornetec.CompareTool.Profiles.Serialization.V1
{
    /// <summary>
    /// Serializable representation of options for how text edits are marked up in redlines.
    /// </summary>
    [Serializable]
    public class RedlineTextStyleDtoV1
    {
        /// <summary>
        /// The public parameterless constructor lets the serializer create the object. Because the
        /// properties are init-only, values can be set only during construction or deserialization
        /// and stay fixed afterwards.
        /// </summary>
        public RedlineTextStyleDtoV1()
        {
        }

        /// <summary>
        /// Underline markup style to apply, if any.
        /// </summary>
        public UnderlineStyleDtoV1? Underline { get; init; }
            
        /// <summary>
        /// Strikethrough markup style to apply, if any.
        /// </summary>
        public StrikethroughStyleDtoV1? Strikethrough { get; init; }
        /// <summary>
        /// Highlight colour to apply, if any.
        /// </summary>
        public Color? HighlightColour { get; init; }

        /// <summary>
        /// Text colour to apply, if any.
        /// </summary>
        public Color? TextColor { get; init; }
            
        /// <summary>
        /// Specifies a text Markup.Decorations value that specify how the text markup
        /// will occur in Microsoft Word. Underline text, Double underline text etc.
        /// VBA documentation: https://learn.microsoft.com/en-us/office/vba/api/word.markup.decorations
        /// </summary>
        public WordMarkupTextDecorationDtoV1? WordApiTextDecoration { get; init; }

        /// <summary>
        /// Specifies a text Markup.Colors value that specify the colors that will be used to
        /// underline markup text in a Word Document.
        /// VBA documentation: https://learn.microsoft.com/en-us/office/vba/api/word.markup.colors
        /// </summary>
        public WordMarkupTextColorDtoV1? WordApiTextColor{ get; init; }
    }
}
