namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// A frame's position and size as four doubles. Being a readonly record struct, it compares by
/// value and is copied on assignment, so two frames with equal X, Y, Width and Height are equal.
/// </summary>
internal readonly record struct ChildFrame(
	double X,
	double Y,
	double Width,
	double Height);

/// <summary>
/// Geometry of an authored shape: either a named preset with its adjustment values, or
/// a free-form path.
/// </summary>
/// <param name="Kind">How the shape's outline was authored.</param>
/// <param name="PresetName">
/// OOXML DrawingML preset-shape name (<c>roundRect</c>, <c>chevron</c>, …) when
/// <paramref name="Kind"/> is <see cref="ShapeGeometryKind.Preset"/>; otherwise
/// <see langword="null"/>.
/// </param>
/// <param name="Adjustments">
/// Adjustment values the author actually used, keyed by name. An absent key just means
/// the author kept the default.
/// </param>
internal sealed record ShapeGeometry(
	ShapeGeometryKind Kind,
	string? PresetName,
	System.Collections.Generic.IReadOnlyDictionary<string, double> Adjustments)
{
	/// <summary>Path when <see cref="Kind"/> is <see cref="ShapeGeometryKind.Custom"/>; otherwise <see langword="null"/>.</summary>
	public ShapeCustomPath? CustomPath { get; init; }

	/// <summary>A shape authored as a preset, e.g. <c>roundRect</c>, <c>chevron</c>.</summary>
	/// <remarks>
	/// When no adjustments are supplied, a frozen empty map shared across every preset
	/// shape is used.
	/// </remarks>
	public static ShapeGeometry Preset(
		string presetName,
		System.Collections.Generic.IReadOnlyDictionary<string, double>? adjustments = null) =>
		new(ShapeGeometryKind.Preset, presetName, adjustments ?? NoAdjustments);

	/// <summary>A shape authored as a free-form path.</summary>
	public static ShapeGeometry Custom(ShapeCustomPath path) =>
		new(ShapeGeometryKind.Custom, null, NoAdjustments) { CustomPath = path };

	/// <summary>
	/// Declared after the factory methods, yet static field initialisers run before any static
	/// member is used, so Preset and Custom never see it null. Every shape built without
	/// adjustments shares this one frozen instance, so no caller can add entries to it.
	/// </summary>
	private static readonly System.Collections.Generic.IReadOnlyDictionary<string, double>
		NoAdjustments =
		System.Collections.Frozen.FrozenDictionary<string, double>.Empty;
}

/// <summary>
/// How a shape's outline was authored: a named preset, or a free-form path.
/// </summary>
public enum ShapeGeometryKind
{
	/// <summary>A DrawingML preset shape, named in <see cref="ShapeGeometry.PresetName"/>.</summary>
	Preset,
	/// <summary>A free-form path — see <see cref="ShapeGeometry.CustomPath"/>.</summary>
	Custom,
}

/// <summary>The preset shape names the renderer can actually draw; see <see cref="IsUnimplementedPreset"/>.</summary>
internal static class ShapePresets
{
	/// <summary>OOXML preset names the renderer draws with first-class geometry.</summary>
	public static System.Collections.Frozen.FrozenSet<string> Implemented { get; } =
		System.Collections.Frozen.FrozenSet.ToFrozenSet(
		new[]
		{
			"rect", "flowChartProcess", "ellipse", "line", "straightConnector1", "bentConnector3",
			"roundRect", "flowChartAlternateProcess", "triangle", "rtTriangle", "chevron",
			"leftBrace", "rightBrace", "bracePair", "bracketPair", "leftBracket", "rightBracket",
			"rightArrow", "leftArrow", "upArrow", "downArrow",
		},
		System.StringComparer.Ordinal);

	/// <summary>Whether <paramref name="geometry"/> names a preset outside <see cref="Implemented"/>. False for non-preset geometry, a missing preset name and null.</summary>
	public static bool IsUnimplementedPreset(ShapeGeometry? geometry) =>
		geometry is { Kind: ShapeGeometryKind.Preset, PresetName: var name } && name is not null
		&& !Implemented.Contains(name);
}
