/*
 * Builds a JSON export of departure-table rows. Each semantic row is paired with the XLSX-rendered
 * row at the same position, and each column entry becomes a cell holding a formatted preview, a
 * change list and word counts. BuildModel is the entry point: it maps columns through ColumnDate,
 * and rows through BuildRow, which calls BuildCell for every column entry. Serialize then writes
 * the finished DTO using the shared options below.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Lornetec.Docx.ChangeList.DeparturesTable.Extraction;
using Lornetec.Docx.ChangeList.DeparturesTable.Json;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.Model.Content;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering
{
	/// <summary>
	/// Projects the aligned semantic + XLSX departure rows into the
	/// Combined DTO and serializes it.
	/// </summary>
	public static class JsonCombinedDeparturesRenderer
	{
		/// <summary>
		/// Property names are written in camel case and null properties are omitted, so a null
		/// LeftHeader, Page, Comments or MissingColumns value never appears in the JSON.
		/// </summary>
		private static readonly JsonSerializerOptions json_options = new JsonSerializerOptions
		{
			PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
		};

		public static CombinedDeparturesDto BuildModel(
			CombinedDeparturesExportMode mode,
			FileName? leftFileDisplayName,
			IReadOnlyList<AlignedDepartureEntryRow> semanticRows,
			IReadOnlyList<AlignedXlsxDepartureRow> xlsxRows,
			IReadOnlyList<DepartureColumn> columns)
		{
			var jsonColumns = columns
				.Select((column, i) => new CombinedDeparturesColumnDto(
					Index: column.Index,
					Header: column.Header.ToString(),
					LeftHeader: ColumnDate(mode, leftFileDisplayName, columns, i)))
				.ToList();

			// Pairing is by position only: semantic row i uses xlsxRows[i], and any XLSX rows
			// beyond the semantic count are ignored.
			var rows = semanticRows
				.Select((semanticRow, i) => BuildRow(semanticRow, xlsxRows[i]))
				.ToList();

			return new CombinedDeparturesDto(
				Mode: ModeString(mode),
				Columns: jsonColumns,
				Rows: rows);
		}

		public static string Serialize(CombinedDeparturesDto dto)
		{
			return JsonSerializer.Serialize(dto, json_options);
		}

		/// <summary>
		/// In Timeline mode, every column after the first takes the previous column's header as its
		/// left side. For columns A, B and C, A gets leftFileDisplayName, B gets "A" and C gets
		/// "B". In OneToMany mode, every column gets leftFileDisplayName, which may be null.
		/// </summary>
		private static string? ColumnDate(
			CombinedDeparturesExportMode mode,
			FileName? leftFileDisplayName,
			IReadOnlyList<DepartureColumn> columns,
			int i)
		{
			if (mode == CombinedDeparturesExportMode.Timeline && i > 0)
			{
				return columns[i - 1].Header.ToString();
			}
			return leftFileDisplayName?.ToString();
		}

		private static CombinedDeparturesRowDto BuildRow(
			AlignedDepartureEntryRow semanticRow,
			AlignedXlsxDepartureRow xlsxRow)
		{
			// Cells use the semantic row's column keys; a column with no XLSX rendering still gets
			// a cell, but its preview is empty.
			var cells = semanticRow.ByColumn.ToDictionary(
				entry => entry.Key,
				entry => BuildCell(
					entry.Value,
					xlsxRow.ByColumn.TryGetValue(entry.Key, out var rendered) ? rendered : null));

			// When the semantic row has no missing columns this stays null, so the property is
			// dropped from the output.
			var missing = semanticRow.MissingColumns?
				.Select(mc => new CombinedDeparturesMissingColumnDto(mc.Column, MissingReasonString(mc.Reason), mc.RefColumn))
				.ToList();

			return new CombinedDeparturesRowDto(
				OriginalParagraphIndex: semanticRow.OriginalParagraphIndex,
				Reference: xlsxRow.SectionReferenceText,
				Cells: cells,
				MissingColumns: missing,
				RowKey: semanticRow.RowKey,
				SuggestedTitle: ClauseTitleSuggester.Suggest(semanticRow));
		}

		/// <summary>
		/// Unknown reasons throw rather than emitting an unrecognised string; ModeString below
		/// follows the same rule.
		/// </summary>
		private static string MissingReasonString(MissingColumnReason reason)
		{
			return reason switch
			{
				MissingColumnReason.NotYetAdded => "notYetAdded",
				MissingColumnReason.Removed => "removed",
				MissingColumnReason.Absent => "absent",
				_ => throw new InvalidCaseException(nameof(reason)),
			};
		}

		/// <summary>
		/// Used as a method-group predicate so that only report items flagged as real changes
		/// become change DTOs.
		/// </summary>
		private static bool IsRealChange(ChangesReportItem item)
		{
			return item.IsRealChange;
		}

		private static CombinedDeparturesCellDto BuildCell(
			DepartureEntry entry,
			XlsxDeparture? rendered)
		{
			// Runs with empty text are skipped, and each run's colour is turned into a "#RRGGBB"
			// string.
			var segments = rendered == null
				? new List<CombinedDeparturesSegmentDto>()
				: rendered.Paragraphs.Runs
					.Where(run => run.Text.Length > 0)
					.Select(run => new CombinedDeparturesSegmentDto(
						Text: run.Text,
						Bold: run.IsBold,
						Strikethrough: run.IsStrikethrough,
						Underline: run.IsUnderline,
						Color: ColorHex(run.Color)))
					.ToList();

			var changes = BuildChanges(entry);
			var hasChange = changes.Count > 0;
			// Word counts are only taken when the change list is non-empty; otherwise they stay 0
			// and 0, even if tokens carry revisions.
			var (wordsInsertedOut, wordsDeletedOut) = hasChange ? ChangeWordCounts(entry) : (0, 0);

			// A page number of zero or below, or an empty comment list, becomes null and is
			// omitted from the JSON.
			return new CombinedDeparturesCellDto(
				HasChanges: hasChange,
				ChangeCount: changes.Count,
				Preview: segments,
				Changes: changes,
				Page: entry.Page > 0 ? entry.Page : null,
				WordsAdded: wordsInsertedOut,
				WordsRemoved: wordsDeletedOut,
				Comments: entry.ClauseComments.Count == 0 ? null : entry.ClauseComments);
		}

		private static List<CombinedDeparturesChangeDto> BuildChanges(DepartureEntry entry)
		{
			// In the fallback path, identifiers are 1-based positions ("1", "2", ...), and the
			// operation, status, notes and move fields are left null.
			if (entry.ChangeReportItems.Count == 0)
			{
				// No tracked-changes report items: fall back to the visible clause changes.
				return
					ClauseChangeContract.VisibleChanges(entry.SubjectClauses)
						.Select((change, index) => new CombinedDeparturesChangeDto(
							Identifier: (index + 1).ToString(CultureInfo.InvariantCulture),
							OperationId: null,
							OperationType: change.Kind,
							ContentType: "text",
							TokenIds: change.TokenIds,
							StatusId: null,
							Notes: null,
							MoveName: null))
						.ToList();
			}

			// A report exists but no clause has changes, so the empty list makes HasChanges false
			// for this cell.
			if (!entry.SubjectClauses.Any(clause => clause.HasChanges))
			{
				// Report enabled but no actual tracked changes in this cell
				return new List<CombinedDeparturesChangeDto>();
			}

			// Changes report rows.
			return entry.ChangeReportItems
				.Where(IsRealChange)
				.Select(item => new CombinedDeparturesChangeDto(
					Identifier: item.Identifier,
					OperationId: item.OperationId,
					OperationType: item.OperationType,
					ContentType: item.ContentType,
					TokenIds: item.TokenIds ?? new List<string>(),
					StatusId: item.StatusId,
					Notes: item.Notes,
					MoveName: item.MoveName))
				.ToList();
		}

		private static (int WordsInserted, int WordsDeleted) ChangeWordCounts(DepartureEntry entry)
		{
			var wordsInserted = 0;
			var wordsDeleted = 0;

			// Counts cover all subject clauses; only Insert and Delete revisions are counted, and
			// other tokens are skipped.
			foreach (var subject in entry.SubjectClauses)
			{
				foreach (var token in subject.Tokens)
				{
					switch (token.Revision)
					{
						case Revision.Insert _:
							wordsInserted += WordCount(token.Text);
							break;
						case Revision.Delete _:
							wordsDeleted += WordCount(token.Text);
							break;
					}
				}
			}

			return (wordsInserted, wordsDeleted);
		}

		/// <summary>
		/// Passing a null separator array splits on any whitespace, and empty entries are removed,
		/// so " two  words " counts as 2.
		/// </summary>
		private static int WordCount(string? text)
		{
			return string.IsNullOrWhiteSpace(text)
				? 0
				: text.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries).Length;
		}

		private static string ModeString(CombinedDeparturesExportMode mode)
		{
			return mode switch
			{
				CombinedDeparturesExportMode.OneToMany => "oneToMany",
				CombinedDeparturesExportMode.Timeline => "timeline",
				_ => throw new InvalidCaseException(nameof(mode)),
			};
		}

		/// <summary>
		/// Alpha is dropped: R=255, G=10, B=255 gives "#FF0AFF".
		/// </summary>
		private static string? ColorHex(System.Drawing.Color? color)
		{
			if (color == null)
			{
				return null;
			}
			var c = color.Value;
			return $"#{c.R:X2}{c.G:X2}{c.B:X2}";
		}
	}
}
