using System.Drawing;
using Aspose.Slides;
using Lornetec.Utilities.NetStandard.Extensions;
using JetBrains.Annotations;

namespace Lornetec.Pptx.Redline.Preprocessing;

internal static class GreyscaleUtilities
{
    public static void ConvertToGreyscale([NotNull] Presentation presentation)
    {
        foreach (var slide in presentation.Slides)
        {
            ConvertToGreyscale(slide);
        }
    }

    private static void ConvertToGreyscale([NotNull] ISlide slide)
    {
        foreach (var shape in slide.Shapes)
        {
            ConvertToGreyscale(shape);
        }
    }

    /// <summary>
    /// Given a shape, convert all colors (fills, text colors, etc.) to greyscale.  Be sure
    /// to descend into tables, groups, etc. as well.
    /// </summary>
    private static void ConvertToGreyscale([NotNull] IShape shape)
    {
        // Convert fill and line formats.
        //
        // Normally, we don't need to convert the underline fill color to greyscale because
        // it doesn't color the picture the way a regular fill color would.
        //
        // However, some sample presentations would not convert to greyscale unless all
        // underline fill colors were converted to greyscale too.
        ConvertTextFormatToGreyscale(shape.FillFormat);
        // LineFormat may be null, and the null-conditional passes that case through to the switch
        // as nothing to do.
        ConvertLineFormatToGreyscale(shape.LineFormat?.FillFormat);

        if (shape is IPictureFrame pictureFrame)
        {
            // Convert all colors in embedded pictures to grey scale too (when possible)
            pictureFrame.PictureFormat.Picture.ImageTransform.AddGrayScaleEffect();
        }
        else if (shape is IAutoShape autoShape)
        {
            ConvertTextFormatToGreyscale(autoShape.TextFrame);
        }
        else if (shape is IGroupShape groupShape)
        {
            // Convert all shapes in group recursively.
            groupShape.Shapes.ForEach(ConvertToGreyscale);
        }
        else if (shape is ITable table)
        {
            ConvertTableToGreyscale(table);
        }
    }

    private static void ConvertTextFormatToGreyscale(IFillFormat format, bool resolveInherited = false)
    {
        switch (format?.FillType)
        {
            case null:
            case FillType.NoFill:
            case FillType.Group:
                // Nothing to do
                break;
            case FillType.Solid:
                format.SolidFillColor.Color = format.SolidFillColor.Color.ToGreyscale();
                break;
            case FillType.NotDefined:
                // Inherited fills are only resolved when asked. Without that, the effective colour
                // would be written in as an explicit local solid fill.
                if (resolveInherited && format.GetFillColor() is { } color)
                {
                    // The fill type is inherited.  Replace it with a solid fill that uses a greyscale
                    // version of the effective color.
                    format.FillType = FillType.Solid;
                    format.SolidFillColor.Color = color.ToGreyscale();
                }

                break;
            case FillType.Pattern:
                format.PatternFormat.ForeColor.Color = format.PatternFormat.ForeColor.Color.ToGreyscale();
                format.PatternFormat.BackColor.Color = format.PatternFormat.BackColor.Color.ToGreyscale();
                break;
            case FillType.Gradient:
                format.GradientFormat.GradientStops.ForEach(stop => stop.Color.Color = stop.Color.Color.ToGreyscale());
                break;
            case FillType.Picture:
                format.PictureFillFormat.Picture.ImageTransform.AddGrayScaleEffect();
                break;
            default:
                // A fill type not listed here throws rather than being left in colour without
                // notice.
                throw new ArgumentOutOfRangeException(nameof(format));
        }
    }

    private static void ConvertLineFormatToGreyscale(ILineFillFormat? format)
    {
        switch (format?.FillType)
        {
            case null:
            case FillType.NotDefined:
            case FillType.NoFill:
            // Picture line fills are left as they are, unlike picture shape fills.
            case FillType.Picture:
            case FillType.Group:
                // Nothing to do
                break;
            case FillType.Solid:
                format.SolidFillColor.Color = format.SolidFillColor.Color.ToGreyscale();
                break;
            case FillType.Pattern:
                format.PatternFormat.ForeColor.Color = format.PatternFormat.ForeColor.Color.ToGreyscale();
                format.PatternFormat.BackColor.Color = format.PatternFormat.BackColor.Color.ToGreyscale();
                break;
            case FillType.Gradient:
                format.GradientFormat.GradientStops.ForEach(stop => stop.Color.Color = stop.Color.Color.ToGreyscale());
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(format));
        }
    }

    private static void ConvertTextFormatToGreyscale(ITextFrame? textFrame)
    {
        // A null frame has no text, so there is nothing to convert.
        if (textFrame == null)
        {
            return;
        }

        var portions = textFrame
           .Paragraphs.SelectMany(para => para.Portions);

        foreach (var portion in portions)
        {
            // Resolve inherited text fill colors, but leave inherited underline colors as they are.
            var portionFormat = portion.PortionFormat;
            ConvertTextFormatToGreyscale(portionFormat.FillFormat, true);
            ConvertTextFormatToGreyscale(portionFormat.UnderlineFillFormat, false);
            ConvertLineFormatToGreyscale(portionFormat.LineFormat.FillFormat);
            // An undefined highlight is skipped, so no highlight is added where there was none.
            if (portionFormat.HighlightColor.ColorType != ColorType.NotDefined)
            {
                portionFormat.HighlightColor.Color = portionFormat.HighlightColor.Color.ToGreyscale();
            }
        }
    }

    private static void ConvertTableToGreyscale([NotNull] ITable table)
    {
        foreach (var cell in table.Rows.SelectMany(r => r.AsICellCollection))
        {
            ConvertTextFormatToGreyscale(cell.TextFrame);
            ConvertTextFormatToGreyscale(cell.CellFormat.FillFormat, false);
        }
    }

    /// <summary>
    /// Get the effective fill color, pulling the color from various fill types.
    /// </summary>
    /// <param name="format">Fill format to read from.</param>
    /// <returns>The effective fill color.</returns>
    private static Color? GetFillColor(this IFillFormat format)
    {
        var effective = format.GetEffective();
        switch (effective.FillType)
        {
            case FillType.Solid:
                return effective.SolidFillColor;
            case FillType.Gradient:
                // Choose the middle gradient stop's color.
                return effective.GradientFormat.GradientStops[(effective.GradientFormat.GradientStops.Count - 1) / 2]
                   .Color;
            case FillType.Pattern:
                // For a pattern, the background colour stands in for the fill colour.
                return effective.PatternFormat.BackColor;
        }

        return null;
    }
}
