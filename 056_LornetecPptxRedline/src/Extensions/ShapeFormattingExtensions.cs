/*
 * Marks shapes for a redline view and styles their text. Colourize puts a coloured border on a
 * shape, then fades pictures or shades other fills, and recurses into groups. FormatText applies a
 * RedlineTextStyle by descending from shape to text frame, paragraph and portion format, and also
 * styles each paragraph's default portion format and bullet. Style values that are absent or None
 * leave the existing formatting as it is.
 */
using Aspose.Slides;

using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Extensions;

using System;
using System.Drawing;

namespace Lornetec.Pptx.Redline.Extensions {
  internal static class ShapeFormattingExtensions {

    /// <summary>
    /// A null colour does nothing.
    /// </summary>
    public static void Colourize(this IShape shape, Color? color) {
      if (color is not Color c) {
        return;
      }

      shape.LineFormat?.SetBorder(c);

      // The border is applied first, so a placeholder with no text still gets it before this early
      // return skips the fill.
      if (shape.Placeholder is not null && shape.ExtractText().IsNullOrEmpty()) {
        return;
      }

      // Pictures are faded with a 50 alpha effect rather than covered by a solid shading fill, so
      // the image stays visible.
      if (shape is IPictureFrame pictureFrame) {
        pictureFrame.PictureFormat.Picture.ImageTransform.AddAlphaModulateFixedEffect(50f);
      } else if (shape?.FillFormat?.FillType == FillType.Picture) {
        shape.FillFormat.PictureFillFormat?.Picture.ImageTransform.AddAlphaModulateFixedEffect(50f);
      } else {
        shape.FillFormat?.SetShading(c);
      }

      // The group is coloured before its children, and each child gets the same colour
      // recursively.
      if (shape is IGroupShape group) {
        group.Shapes.ForEach(s => s.Colourize(color));
      }
    }

    /// <summary>
    /// Replaces any existing fill with a solid colour and adds an Alpha colour transform, which is
    /// 0.2 unless the caller passes another value.
    /// </summary>
    public static void SetShading(this IFillFormat fillFormat, Color? color, float alpha = 0.2f) {
      if (!color.HasValue) {
        return;
      }

      fillFormat.FillType = FillType.Solid;
      fillFormat.SolidFillColor.Color = color.Value;
      fillFormat.SolidFillColor.ColorTransform.Add(ColorTransformOperation.Alpha, alpha);
    }

    /// <summary>
    /// Makes the outline a solid line of the colour with width 2.
    /// </summary>
    public static void SetBorder(this ILineFormat lineFormat, Color? color) {
      if (!color.HasValue) {
        return;
      }

      lineFormat.FillFormat.FillType = FillType.Solid;
      lineFormat.FillFormat.SolidFillColor.Color = color.Value;
      lineFormat.Width = 2d;
    }

    /// <summary>
    /// Shape types other than auto shapes, groups and tables are left untouched. Groups recurse,
    /// and tables style the text frame of every cell in every row.
    /// </summary>
    public static void FormatText(this IShape shape, RedlineTextStyle style) {
      switch(shape) {
        case IAutoShape autoShape: FormatText(autoShape, style); break;
        case IGroupShape group: group.Shapes.ForEach(s => s.FormatText(style)); break;
        case ITable table: table.Rows.ForEach(r => r.ForEach(c => c.TextFrame.FormatText(style))); break;
      }
    }

    public static void FormatText(this IAutoShape autoShape, RedlineTextStyle style) {
      autoShape.TextFrame.FormatText(style);
    }

    public static void FormatText(this ITextFrame textFrame, RedlineTextStyle style) {
      textFrame.Paragraphs.ForEach(p => p.FormatText(style));
    }

    /// <summary>
    /// The portions are styled first. The paragraph format then restyles the default portion format
    /// and the bullet, so new text and list markers match.
    /// </summary>
    public static void FormatText(this IParagraph paragraph, RedlineTextStyle style) {
      paragraph.Portions.ForEach(p => p.PortionFormat.FormatText(style));
      paragraph.ParagraphFormat.FormatText(style);
    }

    public static void FormatText(this IPortionFormat portion, RedlineTextStyle style) {
      // The fill type is forced to solid so that a SolidFillColor set below takes effect.
      portion.FillFormat.FillType = FillType.Solid;

      // Emphasis flags only ever switch bold or italic on, and never turn them off.
      static void ApplyEmphasis(IPortionFormat t, TextEmphasis emphasis) {
        if(emphasis.HasFlag(TextEmphasis.Bold)) {
          t.FontBold = NullableBool.True;
        }

        if(emphasis.HasFlag(TextEmphasis.Italic))
          t.FontItalic = NullableBool.True;
      }
      ApplyEmphasis(portion, style.Emphasis);

      if (style.HighlightColour.HasValue)
        portion.HighlightColor.Color = style.HighlightColour.Value;

      if (style.TextColor.HasValue)
        portion.FillFormat.SolidFillColor.Color = style.TextColor.Value;

      if (style.Underline != UnderlineStyle.None)
        portion.FontUnderline = style.Underline.MapTo();

      if (style.Strikethrough != StrikethroughStyle.None)
        portion.StrikethroughType = style.Strikethrough.MapTo();
    }

    /// <summary>
    /// A text colour also becomes the bullet colour. IsBulletHardColor is set so the bullet uses
    /// that colour rather than following the text.
    /// </summary>
    private static void FormatText(this IParagraphFormat format, RedlineTextStyle style) {
      format.DefaultPortionFormat.FormatText(style);
      if (style.TextColor.HasValue) {
        format.Bullet.Color.Color = style.TextColor.Value;
        format.Bullet.IsBulletHardColor = NullableBool.True;
      }
    }

    /// <summary>
    /// Thick maps to Heavy, and any style not listed falls back to None.
    /// </summary>
    private static TextUnderlineType MapTo(this UnderlineStyle value) {
      return value switch {
        UnderlineStyle.SingleLine => TextUnderlineType.Single,
        UnderlineStyle.DoubleLine => TextUnderlineType.Double,
        UnderlineStyle.Thick => TextUnderlineType.Heavy,
        _ => TextUnderlineType.None,
      };
    }

    private static TextStrikethroughType MapTo(this StrikethroughStyle value) {
      return value switch {
        StrikethroughStyle.SingleLine => TextStrikethroughType.Single,
        StrikethroughStyle.DoubleLine => TextStrikethroughType.Double,
        _ => TextStrikethroughType.None,
      };
    }
  }
}
