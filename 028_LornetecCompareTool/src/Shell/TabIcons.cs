using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Media;

namespace Lornetec.CompareTool.Shell;

/// <summary>
/// The icons of the tabs and of the All tabs menu, from a tab's <see cref="ComparisonDisplay.TabItemModel.Icon"/>:
/// "spinner" while a comparison runs, otherwise the file extension of the compared documents
/// (a document sheet in the colour of its application). An empty icon name shows no icon.
/// </summary>
internal static class TabIcons
{
    private const double Size = 16;

    /// <summary>Shows a tab's icon name as its icon; rebuilt whenever the name changes.</summary>
    public static readonly IDataTemplate Template =
        new FuncDataTemplate<string>((icon, _) => new Image { Width = Size, Height = Size, Source = Image(icon) }, supportsRecycling: false);

    /// <summary>The icon for an icon name; null when the name is empty.</summary>
    public static IImage? Image(string? icon)
    {
        if (string.IsNullOrWhiteSpace(icon))
        {
            return null;
        }

        if (string.Equals(icon, "spinner", StringComparison.OrdinalIgnoreCase))
        {
            return new DrawingImage(new GeometryDrawing
            {
                Geometry = new EllipseGeometry(new Rect(2, 2, Size - 4, Size - 4)),
                Pen = new Pen(new SolidColorBrush(Color.FromRgb(0x80, 0x80, 0x80)), 2, dashStyle: new DashStyle(new double[] { 3, 2 }, 0)),
            });
        }

        var sheet = new GeometryDrawing
        {
            Geometry = new RectangleGeometry(new Rect(3, 1, Size - 6, Size - 2)),
            Brush = new SolidColorBrush(ColorFor(icon.TrimStart('.').ToLowerInvariant())),
        };

        // Three text lines in white over the sheet.
        var lines = new GeometryDrawing
        {
            Geometry = new RectangleGeometry(new Rect(5, 6, Size - 10, 1)),
            Brush = Brushes.White,
        };
        var group = new DrawingGroup();
        group.Children.Add(sheet);
        group.Children.Add(lines);
        group.Children.Add(new GeometryDrawing { Geometry = new RectangleGeometry(new Rect(5, 9, Size - 10, 1)), Brush = Brushes.White });
        group.Children.Add(new GeometryDrawing { Geometry = new RectangleGeometry(new Rect(5, 12, Size - 12, 1)), Brush = Brushes.White });

        return new DrawingImage(group);
    }

    /// <summary>Word blue, Excel green, PowerPoint orange, PDF red; grey for anything else.</summary>
    private static Color ColorFor(string extension) =>
        extension switch
        {
            "doc" or "docx" or "docm" or "dot" or "dotx" or "rtf" or "odt" => Color.FromRgb(0x2B, 0x57, 0x9A),
            "xls" or "xlsx" or "xlsm" or "csv" or "ods" => Color.FromRgb(0x21, 0x73, 0x46),
            "ppt" or "pptx" or "pptm" or "odp" => Color.FromRgb(0xD2, 0x47, 0x26),
            "pdf" => Color.FromRgb(0xD9, 0x30, 0x25),
            _ => Color.FromRgb(0x70, 0x70, 0x70),
        };
}
