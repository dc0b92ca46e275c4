/*
 * Builds the vector glyphs for the toolbar buttons as Avalonia controls. Create picks an icon's
 * Path shapes and puts them on a square Canvas whose side matches the coordinate range of that
 * icon's path data. A Viewbox then scales the canvas uniformly into the requested width and
 * height. Every shape's fill or stroke is bound to the owner button's Foreground, so the glyph
 * follows the button's colour without being rebuilt. Path strings are parsed on each call, and a
 * string that fails to parse gives an empty shape and a warning instead of an exception.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using log4net;

namespace Lornetec.CompareTool.Shell;

internal static class ToolbarIcons
{
    /// <summary>
    /// Used only to report path strings that fail to parse.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(ToolbarIcons));

    /// <summary>
    /// The first argument to Icon is the canvas side in path units: 100 for PopOut, 32 for
    /// Settings, 48 for Help and 24 for the window buttons. Logs sets its own size. An enum value
    /// not listed throws ArgumentOutOfRangeException. Each call builds new controls, because an
    /// Avalonia control can have only one parent, so each button needs its own result.
    /// </summary>
    public static Control Create(ToolbarIcon icon, Button owner, double width, double height) =>
        icon switch
        {
            ToolbarIcon.PopOut => Icon(100, width, height, PopOut(owner)),
            ToolbarIcon.Logs => Logs(owner, width, height),
            ToolbarIcon.Settings => Icon(32, width, height, Settings(owner)),
            ToolbarIcon.Help => Icon(
                48,
                width,
                height,
                Fill(
                    owner,
                    "F1 M48,48z M0,0z M24.2,35.65Q25,35.65 25.55,35.1 26.1,34.55 26.1,33.75 26.1,32.95 25.55,32.4 25,31.85 24.2,31.85 23.4,31.85 22.85,32.4 22.3,32.95 22.3,33.75 22.3,34.55 22.85,35.1 23.4,35.65 24.2,35.65z M22.45,28.35L25.4,28.35Q25.4,27.05 25.725,25.975 26.05,24.9 27.75,23.5 29.3,22.2 29.95,20.95 30.6,19.7 30.6,18.2 30.6,15.55 28.875,13.95 27.15,12.35 24.3,12.35 21.85,12.35 19.975,13.575 18.1,14.8 17.25,16.95L19.9,17.95Q20.45,16.55 21.55,15.775 22.65,15 24.15,15 25.85,15 26.9,15.925 27.95,16.85 27.95,18.3 27.95,19.4 27.3,20.375 26.65,21.35 25.4,22.4 23.9,23.7 23.175,24.975 22.45,26.25 22.45,28.35z M24,44Q19.9,44 16.25,42.425 12.6,40.85 9.875,38.125 7.15,35.4 5.575,31.75 4,28.1 4,24 4,19.85 5.575,16.2 7.15,12.55 9.875,9.85 12.6,7.15 16.25,5.575 19.9,4 24,4 28.15,4 31.8,5.575 35.45,7.15 38.15,9.85 40.85,12.55 42.425,16.2 44,19.85 44,24 44,28.1 42.425,31.75 40.85,35.4 38.15,38.125 35.45,40.85 31.8,42.425 28.15,44 24,44z M24,41Q31.1,41 36.05,36.025 41,31.05 41,24 41,16.9 36.05,11.95 31.1,7 24,7 16.95,7 11.975,11.95 7,16.9 7,24 7,31.05 11.975,36.025 16.95,41 24,41z M24,24z")),
            ToolbarIcon.Minimize => Icon(
                24,
                width,
                height,
                Fill(
                    owner,
                    "F0 M24,24z M0,0z M2.5,12C2.5,11.1716,3.17157,10.5,4,10.5L20,10.5C20.8284,10.5 21.5,11.1716 21.5,12 21.5,12.8284 20.8284,13.5 20,13.5L4,13.5C3.17157,13.5,2.5,12.8284,2.5,12z")),
            ToolbarIcon.Maximize => Icon(
                24,
                width,
                height,
                Fill(
                    owner,
                    "F0 M24,24z M0,0z M22,5C22,3.34315,20.6569,2,19,2L5,2C3.34315,2,2,3.34315,2,5L2,19C2,20.6569,3.34315,22,5,22L19,22C20.6569,22,22,20.6569,22,19L22,5z M20,5C20,4.44772,19.5523,4,19,4L5,4C4.44772,4,4,4.44772,4,5L4,19C4,19.5523,4.44772,20,5,20L19,20C19.5523,20,20,19.5523,20,19L20,5z")),
            ToolbarIcon.Restore => Icon(
                24,
                width,
                height,
                Fill(
                    owner,
                    "F0 M24,24z M0,0z M19,3C20.0543909,3,20.9181678,3.81587733,20.9945144,4.85073759L21,5 21,15C21,16.0543909,20.18415,16.9181678,19.1492661,16.9945144L19,17 17,17 17,19C17,20.0543909,16.18415,20.9181678,15.1492661,20.9945144L15,21 5,21C3.94563773,21,3.08183483,20.18415,3.00548573,19.1492661L3,19 3,9C3,7.94563773,3.81587733,7.08183483,4.85073759,7.00548573L5,7 7,7 7,5C7,3.94563773,7.81587733,3.08183483,8.85073759,3.00548573L9,3 19,3z M15,9L5,9 5,19 15,19 15,9z M19,5L9,5 9,7 15,7 15.1492661,7.00548573C16.1324058,7.07801738,16.9178674,7.86122607,16.9939557,8.84334947L17,9 17,15 19,15 19,5z")),
            ToolbarIcon.Close => Icon(
                24,
                width,
                height,
                Fill(
                    owner,
                    "F1 M24,24z M0,0z M20.7457,3.32851C20.3552,2.93798,19.722,2.93798,19.3315,3.32851L12.0371,10.6229 4.74275,3.32851C4.35223,2.93798 3.71906,2.93798 3.32854,3.32851 2.93801,3.71903 2.93801,4.3522 3.32854,4.74272L10.6229,12.0371 3.32856,19.3314C2.93803,19.722 2.93803,20.3551 3.32856,20.7457 3.71908,21.1362 4.35225,21.1362 4.74277,20.7457L12.0371,13.4513 19.3315,20.7457C19.722,21.1362 20.3552,21.1362 20.7457,20.7457 21.1362,20.3551 21.1362,19.722 20.7457,19.3315L13.4513,12.0371 20.7457,4.74272C21.1362,4.3522,21.1362,3.71903,20.7457,3.32851z")),
            _ => throw new ArgumentOutOfRangeException(nameof(icon)),
        };

    /// <summary>
    /// The shapes are added in order, so a later one draws over an earlier one where they overlap.
    /// </summary>
    private static Viewbox Icon(double viewBox, double width, double height, params Control[] shapes)
    {
        // ClipToBounds cuts off anything drawn outside the square, including parts that a shape's
        // own RenderTransform moves past the edge.
        var canvas = new Canvas { Width = viewBox, Height = viewBox, ClipToBounds = true };
        foreach (var shape in shapes)
        {
            canvas.Children.Add(shape);
        }
        // Stretch.Uniform scales by the smaller of width/viewBox and height/viewBox. A 24-unit
        // canvas in a 16 by 16 box is scaled by 2/3. In a 20 by 16 box it is still scaled by
        // 16/24, leaving spare width. The alignments centre the Viewbox when its parent gives it
        // more room than its set size.
        return new Viewbox
        {
            Child = canvas,
            Width = width,
            Height = height,
            Stretch = Stretch.Uniform,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
    }

    /// <summary>
    /// Uses a 14-unit canvas with thin 0.85 strokes, then enlarges the result with a render
    /// transform instead of changing the canvas.
    /// </summary>
    private static Control Logs(Button owner, double width, double height)
    {
        var icon = Icon(
            14,
            width,
            height,
            Stroke(owner, "M.5 8a2 3.5 0 1 0 4 0a2 3.5 0 1 0-4 0", 0.85),
            Stroke(owner, "M2.5 4.5h9c1.105 0 2 1.567 2 3.5s-.895 3.5-2 3.5h-9m6-4.5h4.801M4.5 9.5H7m.5-5l-2-2", 0.85));
        // A centre origin makes the scale grow evenly on all sides instead of away from the
        // top-left corner.
        icon.RenderTransformOrigin = RelativePoint.Center;
        // The group applies the 1.2 scale first and then moves the glyph up 1 unit in the
        // Viewbox's own coordinates. Render transforms leave layout alone, so a 16-wide icon draws
        // about 19.2 wide while neighbouring controls keep their places.
        icon.RenderTransform = new TransformGroup
        {
            Children =
            {
                new ScaleTransform(1.2, 1.2),
                new TranslateTransform(0, -1),
            },
        };
        return icon;
    }

    /// <summary>
    /// Uses a 32-unit canvas. The 8 by 8 ellipse at (12,12) is a circle centred on (16,16), the
    /// middle of the canvas. Both parts are stroked with width 2 and have no fill bound, so their
    /// interiors stay transparent.
    /// </summary>
    private static Control[] Settings(Button owner)
    {
        var center = new Path
        {
            Data = new EllipseGeometry(new Avalonia.Rect(12, 12, 8, 8)),
            StrokeThickness = 2,
            StrokeLineCap = PenLineCap.Round,
            StrokeJoin = PenLineJoin.Round,
        };
        // This circle is built from an EllipseGeometry instead of a path string, so its stroke
        // binding is set here instead of inside Stroke.
        Bind(center, Shape.StrokeProperty, owner);
        return
        [
            center,
            Stroke(
                owner,
                "F1 M27.758,10.366L26.758,8.634C26.206,7.677,24.983,7.35,24.026,7.902L23.5,8.206C21.5,9.36,19,7.917,19,5.608L19,5C19,3.895,18.105,3,17,3L15,3C13.895,3,13,3.895,13,5L13,5.608C13,7.917,10.5,9.361,8.5,8.206L7.974,7.902C7.017,7.35,5.794,7.677,5.242,8.634L4.242,10.366C3.69,11.323,4.017,12.546,4.974,13.098L5.5,13.402C7.5,14.557,7.5,17.443,5.5,18.598L4.974,18.902C4.017,19.454,3.69,20.677,4.242,21.634L5.242,23.366C5.794,24.323,7.017,24.65,7.974,24.098L8.5,23.794C10.5,22.639,13,24.083,13,26.392L13,27C13,28.105,13.895,29,15,29L17,29C18.105,29,19,28.105,19,27L19,26.392C19,24.083,21.5,22.639,23.5,23.794L24.026,24.098C24.983,24.65,26.206,24.323,26.758,23.366L27.758,21.634C28.31,20.677,27.983,19.454,27.026,18.902L26.5,18.598C24.5,17.443,24.5,14.557,26.5,13.402L27.026,13.098C27.983,12.546,28.311,11.323,27.758,10.366z",
                2),
        ];
    }

    /// <summary>
    /// Two filled shapes on a 100-unit canvas, each shifted by its own translate. The first is
    /// added first, so the second draws over it where they meet. Any part shifted past the canvas
    /// edge is clipped.
    /// </summary>
    private static Control[] PopOut(Button owner)
    {
        var front = Fill(
            owner,
            "F0 M100,100z M0,0z M85.248,91L59.248,91C54.287,91,50.248,86.961,50.248,82L50.248,66C50.248,61.039,54.287,57,59.248,57L85.248,57C90.209,57,94.248,61.039,94.248,66L94.248,82C94.248,86.961,90.209,91,85.248,91z M59.248,63C58.524,63 57.857,63.261 57.337,63.693 56.673,64.245 56.248,65.076 56.248,66L56.248,82C56.248,83.648,57.6,85,59.248,85L85.248,85C86.897,85,88.248,83.648,88.248,82L88.248,66C88.248,64.352,86.897,63,85.248,63L59.248,63z");
        front.RenderTransform = new TranslateTransform(-8.693759, -7);
        var back = Fill(
            owner,
            "F1 M100,100z M0,0z M29.641,77L15,77C8.93,77,4,72.07,4,66L4,20C4,13.93,8.93,9,15,9L64,9C70.07,9 75,13.93 75,20 75,20 75.588,37.14 75.109,40.974 74.96,42.166 73.652,43.005 72.127,43 70.785,42.996 69.367,42.184 69.209,41.019 68.688,37.186 69,20 69,20 69,17.238 66.762,15 64,15L15,15C12.238,15,10,17.238,10,20L10,66C10,68.762,12.238,71,15,71L29.698,71.096C31.358,71.096 31.907,72.394 31.907,74.054 31.907,75.714 31.301,77 29.641,77z");
        back.RenderTransform = new TranslateTransform(10.445532, 7);
        return [front, back];
    }

    /// <summary>
    /// Only Fill follows the button's Foreground; the stroke stays unset, so no outline is drawn.
    /// </summary>
    private static Path Fill(Button owner, string geometry)
    {
        var path = new Path { Data = Geometry(geometry) };
        Bind(path, Shape.FillProperty, owner);
        return path;
    }

    /// <summary>
    /// Round caps and joins soften the line ends. Fill stays unset, so closed stroked figures stay
    /// hollow.
    /// </summary>
    private static Path Stroke(Button owner, string geometry, double thickness)
    {
        var path = new Path
        {
            Data = Geometry(geometry),
            StrokeThickness = thickness,
            StrokeLineCap = PenLineCap.Round,
            StrokeJoin = PenLineJoin.Round,
        };
        Bind(path, Shape.StrokeProperty, owner);
        return path;
    }

    /// <summary>
    /// Source is set to the button, so the binding reads the button's Foreground rather than
    /// anything from the shape's DataContext. When that Foreground changes, for example through a
    /// style, every bound shape follows.
    /// </summary>
    private static void Bind(Shape shape, AvaloniaProperty property, Button owner) =>
        shape.Bind(property, new Binding("Foreground") { Source = owner });

    private static Geometry Geometry(string geometry)
    {
        try
        {
            return Avalonia.Media.Geometry.Parse(geometry);
        }
        catch (Exception ex)
        {
            // A bad path must blank a toolbar glyph, not take the whole UI thread down with it.
            Log.Warn($"Toolbar icon geometry '{geometry[..Math.Min(geometry.Length, 32)]}' could not be parsed", ex);
            // An empty PathGeometry draws nothing, so only this glyph goes blank. The warning logs
            // at most the first 32 characters of the string: a 500-character path logs 32, and a
            // 10-character one logs all of it.
            return new PathGeometry();
        }
    }
}
