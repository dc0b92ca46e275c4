/*
 * Builds the text forms of cell and sheet references: column letters from a 1-based index, a map
 * from worksheet relationship IDs to sheet names, and sheet-qualified references. Sheet names are
 * quoted when they start with a digit or contain anything besides letters, digits and underscores.
 */
namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

internal static class SheetRefs
{
	// 1-based column index → "A", "B", …, "Z", "AA", "AB", …
	internal static string ToColumnName(int index)
	{
		if (index <= 0) return string.Empty;
		string name = string.Empty;
		// Each pass subtracts one before taking the remainder, so there is no zero digit. For 27:
		// v=26 gives 'A', then 26/26=1, v=0 gives 'A', for "AA". For 26: v=25 gives 'Z', then
		// 25/26=0, for "Z".
		for (int v = index; v > 0; v /= 26)
		{
			v -= 1;
			char c = (char)('A' + (v % 26));
			name = c + name;
		}
		return name;
	}

	internal static string ToColumnName(uint index) => ToColumnName((int)index);

	// Map every WorksheetPart relationship ID to its sheet name.
	internal static IReadOnlyDictionary<string, string> BuildSheetNamesByRelId(WorkbookPart workbookPart) =>
		workbookPart.Workbook?.Sheets
			?.Elements<Sheet>()
			.Where(s => !string.IsNullOrEmpty(s.Id?.Value))
			.ToDictionary(
				s => s.Id!.Value!,
				s => s.Name?.Value ?? string.Empty)
		?? new Dictionary<string, string>();

	/// <summary>
	/// Looks up the part's relationship ID in the map built by BuildSheetNamesByRelId; an ID with
	/// no entry yields the fallback.
	/// </summary>
	internal static string GetSheetName(
		WorkbookPart workbookPart,
		IReadOnlyDictionary<string, string> sheetNamesByRelId,
		WorksheetPart worksheetPart,
		string fallback = "") =>
		sheetNamesByRelId.TryGetValue(workbookPart.GetIdOfPart(worksheetPart), out string? name)
			? name
			: fallback;

	internal static string QualifiedRef(string sheetName, string reference) =>
		string.IsNullOrEmpty(sheetName)
			? reference
			: QuoteSheetName(sheetName) + "!" + reference;

	/// <summary>
	/// "Sheet1" stays bare, while "My Sheet" or "1st" get quoted, and embedded apostrophes are
	/// doubled, so O'Brien becomes 'O''Brien'.
	/// </summary>
	internal static string QuoteSheetName(string sheetName) =>
		NeedsQuote(sheetName)
			? "'" + sheetName.Replace("'", "''") + "'"
			: sheetName;

	private static bool NeedsQuote(string s)
	{
		if (s.Length == 0) return false;
		if (char.IsDigit(s[0])) return true;
		foreach (char c in s) if (!char.IsLetterOrDigit(c) && c != '_') return true;
		return false;
	}
}
