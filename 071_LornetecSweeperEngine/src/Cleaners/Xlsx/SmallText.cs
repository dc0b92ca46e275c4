/*
 * Finds cells that hold a value and whose font size, resolved through the workbook stylesheet, is
 * at or below a point-size threshold. Scan reports them against a fixed 6-point threshold. Clean
 * asks the policy for the threshold and then asks it for an action on each cell, clearing the
 * cell's value unless the action is Preserve. StyleResolver copies the cell formats and fonts once
 * per call; when the stylesheet or either list is missing, neither method reports anything.
 */
namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

// Cells whose resolved font size is at or below the threshold.
internal sealed class SmallText : IStep
{
	private const double DefaultMaxPointSize = 6;

	public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
	{
		StyleResolver? s = StyleResolver.Create(doc);
		if (s is null) return;

		foreach (Cell c in AllCells(doc))
		{
			if (HasValue(c) &&
				s.TryGetFontSize(c.StyleIndex, out double pt) &&
				pt <= DefaultMaxPointSize)
			{
				report.Add(new MetadataEntry.SmallText(c.CellReference?.Value));
			}
		}
	}

	public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
	{
		StyleResolver? s = StyleResolver.Create(doc);
		if (s is null) return;

		// The policy is first queried by kind only, to read the threshold; the action for each
		// cell is requested separately below.
		double max = ParseMaxPointSize(policy.GetAction(report.Path, MetadataKind.SmallText));

		foreach (Cell c in AllCells(doc))
		{
			if (HasValue(c) &&
				s.TryGetFontSize(c.StyleIndex, out double pt) && pt <= max)
			{
				var entry = new MetadataEntry.SmallText(c.CellReference?.Value);
				CleaningAction a = policy.GetAction(report.Path, entry);

				switch (a)
				{
					case CleaningAction.Preserve: break;
					case CleaningAction.Remove or CleaningAction.StringReplace:
						ClearValue(c);
						break;
					default:
						throw new InvalidOperationException(
							"Unexpected clean action for small text: " +
							a.GetType().Name);
				}
				// Every matching cell is reported with its action, preserved ones included.
				report.Add(entry, a);
			}
		}
	}

	private static IEnumerable<Cell> AllCells(SpreadsheetDocument doc) =>
		doc.WorkbookPart?.WorksheetParts.SelectMany(ws => ws.Worksheet?.Descendants<Cell>() ?? Enumerable.Empty<Cell>())
		?? Enumerable.Empty<Cell>();

	private static bool HasValue(Cell c) => c.CellValue is not null || c.InlineString is not null;

	private static void ClearValue(Cell c)
	{
		// DataType is reset too, so the emptied cell is not left carrying a type for a value it no
		// longer has.
		c.RemoveAllChildren<CellValue>();
		c.RemoveAllChildren<InlineString>();
		c.DataType = null;
	}

	// A numeric, positive replacement value in the policy overrides the default threshold.
	private static double ParseMaxPointSize(CleaningAction a) =>
		a is CleaningAction.StringReplace r
		&& double.TryParse(r.Value, System.Globalization.NumberStyles.Float,
			System.Globalization.CultureInfo.InvariantCulture, out double v)
		&& v > 0
			? v
			: DefaultMaxPointSize;

	private sealed class StyleResolver
	{
		private readonly IReadOnlyList<CellFormat> _cellFormats;
		private readonly IReadOnlyList<Font> _fonts;

		private StyleResolver(IReadOnlyList<CellFormat> f, IReadOnlyList<Font> fo)
		{ _cellFormats = f; _fonts = fo; }

		public static StyleResolver? Create(SpreadsheetDocument doc)
		{
			Stylesheet? ss = doc.WorkbookPart?.WorkbookStylesPart?.Stylesheet;
			if (ss is null) return null;
			var cf = ss.CellFormats?.Elements<CellFormat>().ToList();
			var fo = ss.Fonts?.Elements<Font>().ToList();
			return cf is null || fo is null ? null : new StyleResolver(cf, fo);
		}

		/// <summary>
		/// StyleIndex picks a CellFormat, whose FontId picks a Font, whose size is the result. A
		/// cell without a StyleIndex, an index past either list, or a font with no positive size
		/// yields false, so such cells are not flagged. A CellFormat without a FontId uses font 0.
		/// Example: StyleIndex 3 → CellFormats[3].FontId 2 → Fonts[2] size 5 → true, pt 5.
		/// </summary>
		public bool TryGetFontSize(UInt32Value? style, out double pt)
		{
			pt = 0;
			if (style is null) return false;
			if (style.Value >= _cellFormats.Count) return false;

			uint fontId = _cellFormats[(int)style.Value].FontId?.Value ?? 0;

			if (fontId >= _fonts.Count) return false;

			Font f = _fonts[(int)fontId];

			double? size = f.FontSize?.Val?.Value;
			pt = size ?? 0;
			return pt > 0;
		}
	}
}
