/*
 * Finds the text rectangle of a VML shape as fractions of its coordinate space. Resolve finds the
 * shapetype the shape names anywhere in the same tree and takes textboxrect, formulas and adj from
 * the shape first, then from the shapetype. When no textboxrect is written, it falls back to a
 * small built-in table keyed by o:spt. The formulas run through VmlFormulaEvaluator, and Evaluate
 * turns the four rectangle tokens into fractions clamped to 0..1. The result is null when neither
 * a textboxrect nor a listed built-in exists, or when the rectangle inverts.
 */
using System.Collections.Frozen;
using System.Globalization;
using System.Runtime.CompilerServices;
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Drawing;

internal static class VmlTextBoxRect
{
    private static readonly string[] RoundRectFormulas =
    [
        "val #0", "sum width 0 #0", "sum height 0 #0", "prod @0 2929 10000",
        "sum width 0 @3", "sum height 0 @3", "val width", "val height",
        "prod width 1 2", "prod height 1 2",
    ];
    /// <summary>
    /// Width and height both use 21600, so every rectangle is taken as a fraction of 21600.
    /// </summary>
    private const double DefaultCoord = 21600;

    /// <summary>
    /// Limo, when set, is passed to the evaluator as xLimo and yLimo.
    /// </summary>
    private sealed record BuiltIn(
        string TextBoxRect, string[] Formulas, double[] Adjust, (double X, double Y)? Limo = null);

    private static readonly FrozenDictionary<int, BuiltIn> BuiltIns = new Dictionary<int, BuiltIn>
    {
        [2] = new("@3,@3,@4,@5", RoundRectFormulas, [3600], (10800, 10800)),
        [176] = new("@3,@3,@4,@5", RoundRectFormulas, [2700], (10800, 10800)),
        [3] = new("3163,3163,18437,18437", [], [], null),
        [13] = new("0,@1,@6,@2",
        [
            "val #0", "val #1", "sum height 0 #1", "sum 10800 0 #1", "sum width 0 #0",
            "prod @4 @3 10800", "sum width 0 @5",
        ], [16200, 5400], null),
    }.ToFrozenDictionary();

    // Runtime shape identity and prototype resolution are ECMA-376-4:2016 §2.6.2/§2.7.2.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static VmlTextRect? Resolve(OpenXmlElement shape)
    {
        // The shape's own path, formulas and adj win over the shapetype it names.
        var typeId = Attr(shape, "type")?.TrimStart('#');
        OpenXmlElement? shapeType = null;
        if (!string.IsNullOrEmpty(typeId))
        {
            // The search covers the whole tree from the topmost ancestor, and the first shapetype
            // whose id matches is used.
            var root = shape.Ancestors().LastOrDefault() ?? shape;
            foreach (var candidate in root.Descendants())
            {
                if (SemanticLocalName(candidate) == "shapetype" && Attr(candidate, "id") == typeId)
                {
                    shapeType = candidate;
                    break;
                }
            }
        }

        // o:spt is read from the shape, then from the shapetype; a value that is not an integer or
        // is not in the table yields no built-in.
        var sptValue = Attr(shape, "spt", "urn:schemas-microsoft-com:office:office")
            ?? (shapeType is null ? null : Attr(shapeType, "spt", "urn:schemas-microsoft-com:office:office"));
        BuiltIn? builtIn = Int(sptValue) is { } spt && BuiltIns.TryGetValue(spt, out var found) ? found : null;

        string? textBoxRect = null;
        // The shape is checked before the shapetype. Within one element the inner loop does not
        // stop, so the last path child with a non-empty textboxrect wins.
        foreach (var source in new[] { shape, shapeType })
        {
            if (source is null || textBoxRect is not null) continue;
            foreach (var child in source.ChildElements)
            {
                if (SemanticLocalName(child) == "path" && Attr(child, "textboxrect") is { Length: > 0 } value)
                    textBoxRect = value;
            }
        }

        // The shape's formulas replace the shapetype's entirely and are never merged with them.
        var formulas = Formulas(shape);
        if (formulas.Length == 0 && shapeType is not null) formulas = Formulas(shapeType);
        if (textBoxRect is null)
        {
            // builtIn is authoritative only when textboxrect is absent (ECMA-376-4:2016 §2.7.2).
            if (builtIn is null) return null;
            textBoxRect = builtIn.TextBoxRect;
            // Built-in formulas are used only when neither element supplied any.
            if (formulas.Length == 0) formulas = builtIn.Formulas;
        }

        var adjust = Adjust(shape, shapeType, builtIn);
        var constants = new VmlFormulaEvaluator.Constants(
            DefaultCoord, DefaultCoord, LimoX: builtIn?.Limo?.X ?? 0, LimoY: builtIn?.Limo?.Y ?? 0);
        var results = VmlFormulaEvaluator.Evaluate(formulas, adjust, constants);
        return Evaluate(textBoxRect, adjust, constants, results);
    }

    // textboxrect lists left,top,right,bottom in shape coordinates; only the first
    // of several ';'-separated rectangles holds the text.
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static VmlTextRect? Evaluate(
        string textBoxRect, IReadOnlyList<double> adjust, in VmlFormulaEvaluator.Constants constants,
        ReadOnlySpan<double> results)
    {
        // Example: "@3,@3,@4,@5" gives four tokens; only the text before the first ';' is read.
        var parts = textBoxRect.Split(';')[0].Split(',', StringSplitOptions.TrimEntries);
        if (parts.Length != 4) throw new FormatException($"Invalid VML textboxrect '{textBoxRect}'.");
        var values = new double[4];
        for (var i = 0; i < values.Length; ++i)
            values[i] = VmlFormulaEvaluator.Argument(parts[i], adjust, constants, results);
        // Example: 1054.4 / 21600 ≈ 0.0488 and 20545.6 / 21600 ≈ 0.9512. Values outside the
        // coordinate space clamp to 0 or 1.
        var left = Math.Clamp((values[0] - constants.OriginX) / constants.Width, 0, 1);
        var top = Math.Clamp((values[1] - constants.OriginY) / constants.Height, 0, 1);
        var right = Math.Clamp((values[2] - constants.OriginX) / constants.Width, 0, 1);
        var bottom = Math.Clamp((values[3] - constants.OriginY) / constants.Height, 0, 1);
        // Equal edges are accepted; a left past the right or a top below the bottom returns null.
        return left <= right && top <= bottom
            ? new VmlTextRect(Left: left, Top: top, Right: right, Bottom: bottom, FullPage: false)
            : null;
    }

    // v:formulas holds one v:f per equation; @n refers to the n-th of them.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string[] Formulas(OpenXmlElement element) =>
        element.ChildElements.FirstOrDefault(f => SemanticLocalName(f) == "formulas")?.ChildElements
            .Select(f => Attr(f, "eqn") ?? "")
            .ToArray() ?? [];

    // adj values override the shapetype's and then the built-in defaults position by position;
    // an empty or unreadable entry keeps the inherited value.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static double[] Adjust(OpenXmlElement shape, OpenXmlElement? shapeType, BuiltIn? builtIn)
    {
        // The list starts as a copy of the built-in defaults, or empty when there is no built-in.
        var values = new List<double>(builtIn?.Adjust ?? []);

        void Parse(string? raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return;
            var parts = raw.Split(',');
            for (var i = 0; i < parts.Length; ++i)
            {
                // Unparsable entries keep the value already at that position, and gaps are padded
                // with 0. Example: built-in [16200, 5400] with adj ",8000" gives [16200, 8000];
                // [2700] with adj "1,2,3" gives [1, 2, 3].
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                    continue;
                while (values.Count <= i) values.Add(0);
                values[i] = value;
            }
        }

        // The shapetype is parsed before the shape, so the shape's entries win position by
        // position.
        if (shapeType is not null) Parse(Attr(shapeType, "adj"));
        Parse(Attr(shape, "adj"));
        return values.ToArray();
    }
}
