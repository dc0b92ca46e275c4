using Color = System.Drawing.Color;
using System.Reactive;
using System.Windows.Media;
using Lornetec.Culture;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings;

/// <summary>
/// Represents a color choice for the user for command bar background and default highlight colors. The colors are defined in <see cref="TextColorPalette"/>
/// and the wpf equivalent in <see cref="Brush"/>.
/// </summary>
public record ColorInfo
{
	private static readonly BrushConverter Converter = new();

	public required TextColorPalette TextColorPalette { get; init; }
	public required string Description { get; init; }
	public required Brush Brush { get; init; }

	/// <summary>
	/// Derived on each read from the palette entry, so it always agrees with TextColorPalette.
	/// </summary>
	public Color Color => TextColorPalette.ToColor();

	/// <summary>
	/// Builds the WPF brush by round-tripping the palette colour through a "#RRGGBB" string, since
	/// BrushConverter parses hex text.
	/// </summary>
	public static ColorInfo From(TextColorPalette paletteColour)
	{
		var html = paletteColour.ToColor().ToHexRgb(leadingHash: true);
		var fromString = Converter.ConvertFromString(html).AssertNotNull();
		var description = DescriptionFor(paletteColour);
		return new ColorInfo{
			TextColorPalette = paletteColour,
			Description = description,
			Brush = (Brush)fromString
		};
	}

	/// <summary>
	/// Looks up "Redline_Color_" plus the enum name in the current culture; a missing or empty
	/// resource falls back to the enum name itself.
	/// </summary>
	private static string DescriptionFor(TextColorPalette palette)
	{
		var resourceName = $"Redline_Color_{palette}";
		var value = Lornetec.Culture.Settings.ResourceManager.GetString(resourceName, Lornetec.Culture.Settings.Culture);
		if (!String.IsNullOrEmpty(value)) {
			return value;
		}

		return palette.ToString();
	}
}

/// <summary>
/// Represents a color choice for the user for highlighting color. It is more complicated than <see cref="ColorInfo"/>
/// because the default highlighting color selection may be None.
/// </summary>
public record HighlightColorInfo(ColorInfo? ColorInfo)
{
	public ColorInfo? ColorInfo { get; init; } = ColorInfo;
	/// <summary>
	/// Fixed at construction from the constructor argument; a later with-expression changing
	/// ColorInfo does not update it.
	/// </summary>
	public string Description { get; } = ColorInfo?.Description ?? Lornetec.Culture.Settings.Redline_Highlight_None;

	/// <summary>
	/// A SolidColorBrush created without a colour paints nothing, so "None" shows no preview.
	/// </summary>
	private static readonly Brush TransparentBrush = new SolidColorBrush();

	public Brush Brush => ColorInfo?.Brush ?? TransparentBrush;

	public Color? Color => ColorInfo?.Color;

	/// <summary>
	/// TextColorPalette.Auto becomes an entry with no ColorInfo instead of a palette colour.
	/// </summary>
	public static HighlightColorInfo From(TextColorPalette paletteColour) => paletteColour == TextColorPalette.Auto
		? new HighlightColorInfo((ColorInfo?)null) : new HighlightColorInfo(ColorInfo.From(paletteColour));
}

/// <summary>
/// Represents a color choice for the user for cell background colors. The colors are defined in <see cref="TableCellColorPalette"/>
/// and the wpf equivalent in <see cref="Brush"/>.
/// </summary>
public record CellColorInfo
{
	private static readonly BrushConverter Converter = new();

	public required TableCellColorPalette CellColorPalette { get; init; }
	public required string Description { get; init; }
	public required Brush Brush { get; init; }

	/// <summary>
	/// Color uses the highlight colour while Brush is built from ToBrushColor, so the saved value
	/// and the preview can differ.
	/// </summary>
	public Color Color => CellColorPalette.ToHighlightColor();

	public static CellColorInfo From(TableCellColorPalette paletteColour)
	{
		var html = paletteColour.ToBrushColor().ToHexRgb(leadingHash: true);
		var fromString = Converter.ConvertFromString(html).AssertNotNull();
		return new CellColorInfo{
			CellColorPalette = paletteColour,
			Description = DescriptionFor(paletteColour),
			Brush = (Brush)fromString
		};
	}

	private static string DescriptionFor(TableCellColorPalette palette)
	{
		// None uses the shared "none" text instead of a per-colour resource.
		if (palette == TableCellColorPalette.NoHighlight) {
			return Lornetec.Culture.Settings.Redline_Highlight_None;
		}

		var resourceName = $"Redline_Color_{palette}";
		var value = Lornetec.Culture.Settings.ResourceManager.GetString(resourceName, Lornetec.Culture.Settings.Culture);
		if (!String.IsNullOrEmpty(value)) {
			return value;
		}

		return palette.ToString();
	}
}
