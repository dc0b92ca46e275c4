using System.Globalization;
using DocumentFormat.OpenXml;
using static Lornetec.Docx.Layout.Drawing.DrawingXml;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Parsing;

namespace Lornetec.Docx.Layout.Drawing;

// Maps DrawingML shape properties (spPr) and the wps:style references onto a ShapeStyle:
// geometry, fill, outline, transform and text color.
internal static class DrawingMlShapeStyleParser
{
	internal static ShapeStyleBuilder.ShapeStyle? ParseDrawingShapeStyle(OpenXmlElement? spPr, OpenXmlElement? wpsStyle, string sourcePath, List<Diagnostic> diagnostics, ThemeColors theme)
	{
		ShapeFill? fill = ParseDrawingFill(spPr, wpsStyle, sourcePath, diagnostics, theme);
		ShapeOutline? outline = ParseDrawingOutline(DirectChild(spPr, "ln"), sourcePath, diagnostics, theme);
		ShapeGeometry? geometry = ParseDrawingGeometry(spPr); // prstGeom, else custGeom, else null (plain rectangle)
		// This runs after geometry parsing so that unimplemented presets are reported, while the
		// geometry itself is still returned.
		ShapeStyleBuilder.ReportUnimplementedPreset(geometry, sourcePath, diagnostics);
		ShapeTransform? transform = ParseDrawingTransform(DirectChild(spPr, "xfrm"), DirectChild(spPr, "scene3d"));
		var textColor = ParseDrawingTextColor(wpsStyle, sourcePath, diagnostics, theme);
		return new ShapeStyleBuilder.ShapeStyle(geometry, fill, outline, transform, textColor);
	}

	// wps:style/a:fontRef color → text color.
	private static string? ParseDrawingTextColor(OpenXmlElement? wpsStyle, string sourcePath, List<Diagnostic> diagnostics, ThemeColors theme)
	{
		OpenXmlElement? fontRef = DirectChild(wpsStyle, "fontRef");
		return fontRef is null ? null : ShapeStyleBuilder.ColorHex(fontRef, theme, diagnostics, sourcePath);
	}

	private static readonly string[] FillPropertyChildren =
		["noFill", "solidFill", "gradFill", "pattFill", "blipFill", "grpFill"];

	// <a:prstGeom> → Preset, with <a:avLst> guides ("val n") becoming guide tweaks.
	// <a:custGeom> → Custom path geometry; unknown commands or missing extents yield no geometry.
	// Neither present → null (plain rectangle).
	private static ShapeGeometry? ParseDrawingGeometry(OpenXmlElement? spPr)
	{
		OpenXmlElement? prstGeom = DirectChild(spPr, "prstGeom");
		if (prstGeom is not null)
		{
			Dictionary<string, double> guideTweaks = new(StringComparer.Ordinal);
			OpenXmlElement? avLst = DirectChild(prstGeom, "avLst");
			if (avLst is not null)
			{
				foreach (OpenXmlElement gd in avLst.ChildElements.Where(e => e.LocalName == "gd"))
				{
					string? gdName = Attr(gd, "name");
					double? value = ParseGuideFormula(Attr(gd, "fmla"));
					if (gdName is not null && value is not null)
						guideTweaks[gdName] = value.Value;
				}
			}

			// prst may be null here. It is passed through, and unimplemented presets are reported
			// by the caller.
			return ShapeGeometry.Preset(Attr(prstGeom, "prst"), guideTweaks);
		}

		OpenXmlElement? custGeom = DirectChild(spPr, "custGeom");
		return custGeom is not null ? ParseCustomGeometry(custGeom) : null;
	}

	private static ShapeGeometry? ParseCustomGeometry(OpenXmlElement custGeom)
	{
		// Only the first path in pathLst is read. Any further paths are ignored.
		OpenXmlElement? path = DirectChild(custGeom, "pathLst")?.ChildElements.FirstOrDefault(e => e.LocalName == "path");
		long? pW = path is null ? null : AttrLong(path, "w");
		long? pH = path is null ? null : AttrLong(path, "h");
		// A path w or h that is missing or not positive would leave the points with no extent to
		// scale against, so there is no geometry.
		if (path is null || pW is null or <= 0 || pH is null or <= 0)
			return null;

		var segments = new List<ShapePathSegment>();
		// Skipping misc nodes such as comments or whitespace keeps them from reaching the
		// unknown-command case, which would drop the path.
		foreach (OpenXmlElement cmd in path.ChildElements.Where(e => e is not OpenXmlMiscNode))
		{
			var stage = cmd.LocalName switch
			{
				"moveTo" => ((ShapePathVerb?)ShapePathVerb.MoveTo, 1),
				"lnTo" => (ShapePathVerb.LineTo, 1),
				"quadBezTo" => (ShapePathVerb.QuadraticBezierTo, 2),
				"cubicBezTo" => (ShapePathVerb.CubicBezierTo, 3),
				"close" => (ShapePathVerb.Close, 0),
				_ => (null, 0)
			};
			// An element that is not a known path command drops the whole custom geometry, rather
			// than drawing a partial path.
			if (stage.Item1 is not { } verb)
				return null;
			var points = cmd.ChildElements.Where(e => e.LocalName == "pt")
				.Select(pt => new ShapePathPoint(AttrLong(pt, "x") ?? 0, AttrLong(pt, "y") ?? 0)).ToList();
			// Extra points beyond the minimum are kept. Too few points drop the geometry. A
			// missing x or y counts as 0.
			if (points.Count < stage.Item2)
				return null;
			segments.Add(new ShapePathSegment(verb, points));
		}
		return segments.Count > 0
			? ShapeGeometry.Custom(new ShapeCustomPath(pW.Value, pH.Value, segments))
			: null;
	}

	// Fill resolution: a:spPr (<a:noFill> → None; solidFill → Solid) takes precedence. Any other fill
	// child in spPr (gradient, pattern, picture, group) is not rendered → null. Without a fill in spPr,
	// the wps:style/a:fillRef reference is used.
	private static ShapeFill? ParseDrawingFill(OpenXmlElement? spPr, OpenXmlElement? wpsStyle, string sourcePath, List<Diagnostic> diagnostics, ThemeColors theme)
	{
		if (spPr is not null)
		{
			// noFill is checked before solidFill, so noFill wins when both are present.
			if (DirectChild(spPr, "noFill") is not null)
				return ShapeFill.None;

			OpenXmlElement? solidFill = DirectChild(spPr, "solidFill");
			if (solidFill is not null)
			{
				string? color = ShapeStyleBuilder.ColorHex(solidFill, theme, diagnostics, sourcePath);
				// A solidFill whose colour does not resolve yields null rather than falling back
				// to fillRef. ColorHex is given the diagnostics list for the unresolved colour.
				return color is null ? null : ShapeFill.Solid(color, ShapeStyleBuilder.Alpha(solidFill));
			}

			// A fill child that is neither noFill nor solidFill: no solid color to render, and the
			// style reference must not override it.
			if (FillPropertyChildren.Any(name => DirectChild(spPr, name) is not null))
				return null;
		}

		return ParseFillReference(wpsStyle, sourcePath, diagnostics, theme);
	}

	// wps:style/a:fillRef: idx 0 → None; a solid (or unknown) theme fill style → the reference color;
	// any other theme fill style → null.
	private static ShapeFill? ParseFillReference(OpenXmlElement? wpsStyle, string sourcePath, List<Diagnostic> diagnostics, ThemeColors theme)
	{
		OpenXmlElement? fillRef = DirectChild(wpsStyle, "fillRef");
		if (fillRef is null || AttrLong(fillRef, "idx") is not { } idx)
			return null;
		// idx 0 means no fill, even if fillRef carries a colour.
		if (idx == 0)
			return ShapeFill.None;

		// A null kind means the theme has no entry for this index. It is treated like a solid
		// fill, so the reference colour is still used.
		string? kind = theme.FillStyleKind((int)idx);
		return kind is "solidFill" or null
			? (ShapeStyleBuilder.ColorHex(fillRef, theme, diagnostics, sourcePath) is { } color
				? ShapeFill.Solid(color, ShapeStyleBuilder.Alpha(fillRef))
				: null)
			: null;
	}

	// a:ln: noFill, zero width or no solid fill color → null.
	private static ShapeOutline? ParseDrawingOutline(OpenXmlElement? outline, string sourcePath, List<Diagnostic> diagnostics, ThemeColors theme)
	{
		if (outline is null || DirectChild(outline, "noFill") is not null)
			return null;

		long? w = AttrLong(outline, "w");
		// An explicit w="0" hides the outline. A missing w falls through to the default width
		// below.
		if (w == 0)
			return null;
		double widthEmu = EmuToPt(w);
		if (widthEmu <= 0)
			widthEmu = 0.75; // default line width when absent

		// The first solidFill anywhere under ln is used, not only a direct child. Its presence is
		// what lets the Alpha call below take solidFill without a null check.
		OpenXmlElement? solidFill = FirstDescendant(outline, "solidFill");
		string? color = solidFill is null
			? null
			: ShapeStyleBuilder.ColorHex(solidFill, theme, diagnostics, sourcePath);
		// Without a resolvable colour there is no outline at all, even if a dash or arrowheads are
		// set.
		return color is null ? null : new ShapeOutline(color, widthEmu, ShapeStyleBuilder.Alpha(solidFill!))
		{
			DashPattern = ShapeStyleBuilder.TryPresetDash(Attr(DirectChild(outline, "prstDash"), "val"), out IReadOnlyList<double>? dash) ? dash : null,
			HeadEnd = EndArrow(Attr(DirectChild(outline, "headEnd"), "type")),
			TailEnd = EndArrow(Attr(DirectChild(outline, "tailEnd"), "type")) // "arrow" = the open barb
		};
	}

	private static LineEndArrow EndArrow(string? type) => type?.Trim().ToLowerInvariant() switch
	{
		"triangle" => LineEndArrow.Block,
		"arrow" => LineEndArrow.Open,
		"stealth" => LineEndArrow.Stealth,
		"diamond" => LineEndArrow.Diamond,
		"oval" => LineEndArrow.Oval,
		_ => LineEndArrow.None
	};

	// a:xfrm rot (1/60000 degree), flipH, flipV → ShapeTransform. An upright, flat a:scene3d camera roll
	// is subtracted from the rotation.
	internal static ShapeTransform? ParseDrawingTransform(OpenXmlElement? xfrm, OpenXmlElement? scene3d = null)
	{
		// rot is in 1/60000 degree, so 5400000 gives 90 degrees. When rot is absent the rotation
		// is 0.
		double rotDegrees = (xfrm is null ? null : AttrLong(xfrm, "rot")) is { } rot ? rot / 60000.0 : 0;
		bool flipH = xfrm is not null && (AttrBool(xfrm, "flipH") ?? false); // absent = false
		bool flipV = xfrm is not null && (AttrBool(xfrm, "flipV") ?? false);
		// Only the roll feeds the rotation. A camera that is not upright and flat returns zero, so
		// the xfrm rotation is used unchanged.
		var (scene3dRoll, scene3dRollTileMapped) = scene3d is null ? (0, false) : ClassifyCameraRoll(scene3d);
		return new ShapeTransform(rotDegrees - scene3dRoll, flipH, flipV);
	}

	// a:scene3d/a:camera/a:rot: lat/lon/rev in 1/60000 degree. A front camera without pitch or yaw yields
	// its in-plane roll; any other rotation yields no roll and is flagged.
	internal static (double RollDegrees, bool RollTileMapped) ClassifyCameraRoll(OpenXmlElement? scene3d)
	{
		OpenXmlElement? rot = DirectChild(DirectChild(scene3d, "camera"), "rot");
		if (rot is null)
			return (0, false);
		double lat = (AttrLong(rot, "lat") ?? 0) / 60000.0, lon = (AttrLong(rot, "lon") ?? 0) / 60000.0, rev = (AttrLong(rot, "rev") ?? 0) / 60000.0;
		string? prst = Attr(DirectChild(scene3d, "camera"), "prst"); // ST_PresetCameraType
		bool upright = prst is "orthographicFront" or "perspectiveFront";
		// A tolerance of half a degree on lat and lon keeps near-zero camera angles counting as
		// flat.
		bool flat = Math.Abs(lat) <= 0.5 && Math.Abs(lon) <= 0.5;
		if (upright && flat)
			return (rev, false);
		// The roll is not subtracted in this case, but it is still reported when there is any roll
		// or any pitch or yaw beyond half a degree.
		bool tileMapped = rev != 0 || !flat;
		return (0, tileMapped);
	}

	private static double? ParseGuideFormula(string? fmla)
	{
		if (string.IsNullOrWhiteSpace(fmla))
			return null;
		string[] parts = fmla.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		// Only the form "val n" is read, and n is divided by 100000, so "val 50000" becomes 0.5.
		// Formulas with any other operator yield null and the guide is dropped, leaving the preset
		// default.
		return parts.Length == 2 && parts[0] == "val" && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v / 100000.0 : null;
	}
}
