/*
 * Converts a redline text style to and from its stored V1 form. Writing stores the underline,
 * strikethrough and colours as they are, plus one Word-style decoration and a palette text colour.
 * Reading lets that one decoration decide emphasis and, for line decorations, underline and
 * strikethrough. It takes the remaining fields from the stored values or else the defaults.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Common.Settings;

namespace Lornetec.CompareTool.Profiles.Serialization.V1
{
    [Serializable]
    [SuppressMessage("ReSharper", "MemberCanBeInternal")]
    public class RedlineTextStyleDto
    {
        public UnderlineStyleDto? Underline { get; init; }
        public StrikethroughStyleDto? Strikethrough { get; init; }
        public System.Drawing.Color? HighlightColour { get; init; }
        public System.Drawing.Color? TextColor { get; init; }
        public SimpleTextDecoration? WordApiTextDecoration { get; init; }
        public TextColorPalette? WordApiTextColor { get; init; }

        public static RedlineTextStyleDto From(RedlineTextStyle redlineTextStyle)
        {
            return new RedlineTextStyleDto
            {
                Underline = (UnderlineStyleDto)redlineTextStyle.Underline,
                Strikethrough = (StrikethroughStyleDto)redlineTextStyle.Strikethrough,
                HighlightColour = redlineTextStyle.HighlightColour,
                TextColor = redlineTextStyle.TextColor,
                WordApiTextDecoration = redlineTextStyle.ToSimpleTextDecoration(),
                WordApiTextColor = redlineTextStyle.TextColor?.ToTextPaletteColor() ?? TextColorPalette.Auto,
            };
        }

        public RedlineTextStyle ToRedlineTextStyle(RedlineTextStyle defaults)
        {
            // Emphasis comes only from the decoration. Bold or Italic set it, and anything else,
            // including null, gives None; defaults never supply emphasis.
            TextEmphasis emphasis = WordApiTextDecoration switch
            {
                SimpleTextDecoration.Bold => TextEmphasis.Bold,
                SimpleTextDecoration.Italic => TextEmphasis.Italic,
                _ => TextEmphasis.None,
            };

            UnderlineStyle underline;
            StrikethroughStyle strikethrough;

            // The four line decorations override the stored Underline and Strikethrough, and each
            // one clears the other kind of line. Example: DoubleUnderline with a stored
            // Strikethrough of SingleLine reads back as underline DoubleLine and strikethrough
            // None.
            switch (WordApiTextDecoration)
            {
                case SimpleTextDecoration.Underline:
                    underline = UnderlineStyle.SingleLine;
                    strikethrough = StrikethroughStyle.None;
                    break;

                case SimpleTextDecoration.DoubleUnderline:
                    underline = UnderlineStyle.DoubleLine;
                    strikethrough = StrikethroughStyle.None;
                    break;

                case SimpleTextDecoration.Strikethrough:
                    underline = UnderlineStyle.None;
                    strikethrough = StrikethroughStyle.SingleLine;
                    break;

                case SimpleTextDecoration.DoubleStrikethrough:
                    underline = UnderlineStyle.None;
                    strikethrough = StrikethroughStyle.DoubleLine;
                    break;

                // Bold, Italic, null or any other value keeps the stored lines, and a null stored
                // value takes the default.
                default:
                    underline = (UnderlineStyle?)Underline ?? defaults.Underline;
                    strikethrough = (StrikethroughStyle?)Strikethrough ?? defaults.Strikethrough;
                    break;
            }

            // Each colour falls back to its default independently; WordApiTextColor is not read
            // back.
            var textColor = TextColor ?? defaults.TextColor;
            var highlightColour = HighlightColour ?? defaults.HighlightColour;

            return new RedlineTextStyle
            {
                Emphasis = emphasis,
                Underline = underline,
                Strikethrough = strikethrough,
                TextColor = textColor,
                HighlightColour = highlightColour,
            };
        }
    }
}
