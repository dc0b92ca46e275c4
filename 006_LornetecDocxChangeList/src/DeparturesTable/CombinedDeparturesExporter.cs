/*
 * Builds one combined departures table from several comparisons. Each comparison is extracted into
 * departure entries, the entries are aligned into rows according to the one-to-many or timeline
 * mode, and each aligned row is turned into docx or xlsx cells by per-column factories. A column
 * index is the comparison's position in Parameters.Comparisons, and the extraction results,
 * factory dictionaries, row dictionaries and DepartureColumn list all share it. BuildJsonModel and
 * Export each rerun extract, align and header uniquifying. Export also maps review annotations to
 * rows, resolves a template and chooses a renderer by output extension.
 */
using Lornetec.Docx.ChangeList.DeparturesTable.Alignment;
using Lornetec.Docx.ChangeList.DeparturesTable.Extraction;
using Lornetec.Docx.ChangeList.DeparturesTable.Json;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.ChangeList.DeparturesTable.Rendering;
using Lornetec.Docx.ChangeList.Models;
using Lornetec.Docx.Model;
using Lornetec.Docx.Redline;
using Lornetec.Docx.Model.Content;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.Docx.ChangeList.DeparturesTable;

public class CombinedDeparturesExporter
{
  private static readonly ILog Log = LogManager.GetLogger(typeof(CombinedDeparturesExporter));
  /// <summary>
  /// A one-character string, so it can be compared with a run's whole text; runs consisting only of
  /// this marker are left out of fallback titles.
  /// </summary>
  private static readonly string PilcrowMarker = '¶'.ToString();

  private readonly CombinedDeparturesExportParameters Parameters;
  /// <summary>
  /// May be null; only xlsx export needs it, and that path throws InvalidOperationException when it
  /// is missing.
  /// </summary>
  private readonly XlsxCombinedDeparturesRenderer? XlsxRenderer;

  public CombinedDeparturesExporter(
    CombinedDeparturesExportParameters parameters,
    XlsxCombinedDeparturesRenderer? xlsxRenderer = null)
  {
    Parameters = parameters;
    XlsxRenderer = xlsxRenderer;
  }

  private record ExtractionResult(
    FileName DisplayName,
    DocxDepartureFactory DocxFactory,
    XlsxDepartureFactory XlsxFactory,
    ClausesData ClausesData,
    IReadOnlyList<ExtendedClauseInfo> ExtendedClauses,
    List<DepartureEntry> Entries);

  /// <summary>
  /// Returns one result per comparison, in comparison order, so a list index is the column index
  /// used by every later step; the scope is All for the JSON model and Changes for Export.
  /// </summary>
  private List<ExtractionResult> ExtractAll(DeparturesExportScope scope)
  {
    return Parameters.Comparisons
      .Select(comparison =>
      {
        // One extended-clause context is built per comparison and handed to the extractor and both
        // factories, so they all read clauses from the same context.
        var extendedClauses = ExtendedClauseInfoBuilder.BuildContext(comparison.ExtractionParameters);
        var extractor = new DepartureExtractor(comparison.ExtractionParameters, extendedClauses);
        var entries = extractor.Extract(DepartureExtractionMode.CombinedAggregationCandidates, scope);
        return new ExtractionResult(
          comparison.RightFileDisplayName,
          new DocxDepartureFactory(comparison.ExtractionParameters, extendedClauses),
          new XlsxDepartureFactory(comparison.ExtractionParameters, extendedClauses),
          comparison.ExtractionParameters.ClausesData,
          extractor.ExtendedClauses,
          entries);
      })
      .ToList();
  }

  // Unique column headers: the columns dict is keyed by index, so repeated
  // names (a counterparty uploaded under its own file name, or shared by two files) silently collapsed
  // into one column downstream and showed up as missing entries on export. Suffix later occurrences.
  private static List<DepartureColumn> UniquifyHeaders(List<DepartureColumn> columns)
  {
    // Every original header is reserved, so a generated suffix never takes a name that another
    // column already carries. With headers A, A, "A (2)": the first A is kept, the second skips
    // the reserved "A (2)" and becomes "A (3)", and the third keeps "A (2)".
    var reserved = new HashSet<string>(columns.Select(c => c.Header.ToString()), StringComparer.Ordinal);
    var seen = new HashSet<string>(StringComparer.Ordinal);
    var result = new List<DepartureColumn>(columns.Count);
    foreach (var column in columns)
    {
      var name = column.Header.ToString();
      if (seen.Add(name))
      {
        result.Add(column);
        continue;
      }
      int suffix = 2;
      FileName candidate;
      string candidateName;
      do
      {
        candidate = column.Header.WithSuffix($" ({suffix})");
        candidateName = candidate.ToString();
        suffix++;
      } while (seen.Contains(candidateName) || reserved.Contains(candidateName));
      seen.Add(candidateName);
      // The with-expression changes only the header and keeps the column's index.
      result.Add(column with { Header = candidate });
    }
    return result;
  }

  private IReadOnlyList<AlignedDepartureEntryRow> AlignRows(IReadOnlyList<ExtractionResult> results)
  {
    switch (Parameters.Mode)
    {
    case CombinedDeparturesExportMode.OneToMany:
      // Both aligners receive the per-column entry lists in column order; the timeline aligner
      // also gets each column's clauses data and extended clauses, and any other mode throws.
      return OneToManyDeparturesAligner.Align(results.Select(r => r.Entries).ToList());

    case CombinedDeparturesExportMode.Timeline:
      return TimelineDeparturesAligner.Align(
        results.Select(r => r.Entries).ToList(),
        results.Select(r => r.ClausesData).ToList(),
        results.Select(r => r.ExtendedClauses).ToList());

    default:
      throw new InvalidCaseException(nameof(Parameters.Mode));
    }
  }

  private static List<AlignedDocxDepartureRow> BuildDocxRows(
    IReadOnlyList<AlignedDepartureEntryRow> alignedRows,
    IReadOnlyList<ExtractionResult> results)
  {
    // Keyed by list position so the keys match those of row.ByColumn; a key that is missing here
    // would make the indexer below throw.
    var docxFactoryByColumn = results.Select((r, i) => new
      {
        ColumnIndex = i,
        Factory = r.DocxFactory
      })
      .ToDictionary(item => item.ColumnIndex, item => item.Factory);

    var xlsxFactoryByColumn = results.Select((r, i) => new
      {
        ColumnIndex = i,
        Factory = r.XlsxFactory
      })
      .ToDictionary(item => item.ColumnIndex, item => item.Factory);

    return alignedRows
      .Select(row =>
      {
        // Only columns present in the aligned row get a built departure, so a row can have fewer
        // cells than there are columns.
        var docxRowByColumn = row.ByColumn.ToDictionary(kvp => kvp.Key, kvp => docxFactoryByColumn[kvp.Key].Build(kvp.Value));

        // Takes the section reference of the first built departure, in dictionary order, that has
        // a non-empty one.
        var section = docxRowByColumn.Values
          .Select(departure => departure.SectionReference)
          .FirstOrDefault(section => section.Count > 0);

        // No column had a section reference, so a suggested title becomes a single text paragraph;
        // with no title, the list is empty, so the section is never null.
        if (section is null || section.Count == 0)
        {
          string? title = SuggestClauseTitle(row, xlsxFactoryByColumn);

          List<Paragraph> paragraphs;
          if (title is not null)
          {
            paragraphs = new List<Paragraph>
            {
              new(new Text(title))
            };
          }
          else
          {
            paragraphs = new List<Paragraph>();
          }

          section = paragraphs;
        }

        return new AlignedDocxDepartureRow(section, docxRowByColumn);
      })
      .ToList();
  }
  private static List<AlignedXlsxDepartureRow> BuildXlsxRows(
    IReadOnlyList<AlignedDepartureEntryRow> alignedRows,
    IReadOnlyList<ExtractionResult> results)
  {
    var xlsxFactoryByColumn = results.Select((r, i) => new
      {
        ColumnIndex = i,
        Factory = r.XlsxFactory
      })
      .ToDictionary(item => item.ColumnIndex, item => item.Factory);

    return alignedRows
      .Select(row =>
      {
        var xlsxRowByColumn = row.ByColumn.ToDictionary(kvp => kvp.Key, kvp => xlsxFactoryByColumn[kvp.Key].Build(kvp.Value));

        // Uses the first non-blank section reference text among the row's columns.
        var sectionReferenceText = xlsxRowByColumn.Values
          .Select(departure => departure.SectionReferenceText)
          .FirstOrDefault(text => !string.IsNullOrWhiteSpace(text));

        // Fall back to a document-derived title when no column has a clause number (e.g. an
        // amendment's Introduction), matching the docx path.
        if (string.IsNullOrWhiteSpace(sectionReferenceText))
        {
          // Falls back to an empty string, so the xlsx row always has non-null section text.
          sectionReferenceText = SuggestClauseTitle(row, xlsxFactoryByColumn) ?? string.Empty;
        }

        return new AlignedXlsxDepartureRow(sectionReferenceText, xlsxRowByColumn);
      })
      .ToList();
  }

  // Title for a row whose text has no clause number: the change's own title when there is one
  // (paragraph styles or a single-line change), else a short leading text snippet.
  private static string? SuggestClauseTitle(
    AlignedDepartureEntryRow row,
    IReadOnlyDictionary<int, XlsxDepartureFactory> xlsxFactoryByColumn)
  {
    // The suggester runs first. Otherwise each column in row order is rebuilt as an xlsx
    // departure, and the text of its runs is joined, skipping struck-through runs and pilcrow-only
    // runs.
    var suggested = ClauseTitleSuggester.Suggest(row);
    if (!string.IsNullOrWhiteSpace(suggested))
    {
      return suggested;
    }

    foreach (var kvp in row.ByColumn)
    {
      // A column key with no factory is skipped rather than failing.
      if (!xlsxFactoryByColumn.TryGetValue(kvp.Key, out var factory))
      {
        continue;
      }

      var firstLine = string.Concat(
        factory.Build(kvp.Value).Paragraphs.Runs
          .Where(r => !r.IsStrikethrough && r.Text != PilcrowMarker)
          .Select(r => r.Text));
      // Splitting with null separators splits on whitespace, so "  Scope\n of  work " becomes
      // "Scope of work".
      firstLine = string.Join(" ", firstLine.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

      if (firstLine.Length > 0)
      {
        // The first column with non-empty text wins. Text over 80 characters is cut to 80,
        // trailing whitespace is trimmed and an ellipsis is added; a 100-character line becomes at
        // most 80 characters plus "…".
        return firstLine.Length <= 80 ? firstLine : firstLine[..80].TrimEnd() + "…";
      }
    }

    return null;
  }

  /// <summary>
  /// One-to-many needs the left file's display name and throws without it; Export calls this before
  /// any rendering starts.
  /// </summary>
  private string GetExportDisplayName() => Parameters.Mode switch
  {
    CombinedDeparturesExportMode.OneToMany =>
      Parameters.LeftFileDisplayName is not null
        ? $"{Parameters.LeftFileDisplayName} - Combined Departures"
        : throw new InvalidOperationException("Left file display name is required for one-to-many combined departures export."),
    CombinedDeparturesExportMode.Timeline => "Timeline - Combined Departures",
    _ => throw new InvalidCaseException(nameof(Parameters.Mode)),
  };

  /// <summary>
  ///   The combined-table template to render into: <paramref name="templateFilePath"/> when it holds a
  ///   readable combined table, else the shipped combined template.
  /// </summary>
  private static FilePath ResolveCombinedTemplate(FilePath templateFilePath)
  {
    try
    {
      // Opening the document and reading its combined table checks that the template is usable;
      // the column-width callback returns no widths because only the read's success matters.
      using var docxModel = DocxModel.Open(templateFilePath);
      CombinedTemplateTable.Read(docxModel.MainDocumentPart.Root.Body, r => Array.Empty<double?>());
      return templateFilePath;
    }
    catch (Exception e) when (e is not OperationCanceledException)
    {
      Log.Warn($"Departures template '{templateFilePath}' is unusable for the combined table; using the shipped combined template.", e);
      return DeparturesExporter.ResolveDefaultCombinedDocxTemplate();
    }

  }

  public CombinedDeparturesDto BuildJsonModel()
  {
    // The JSON model covers the All scope and is built from xlsx rows only, never from docx rows.
    var extractionResults = ExtractAll(DeparturesExportScope.All);

    var alignedRows = AlignRows(extractionResults);

    var columns = UniquifyHeaders(extractionResults.Select((r, i) => new DepartureColumn(i, r.DisplayName)).ToList());
    
    var xlsxRows = BuildXlsxRows(alignedRows, extractionResults);

    return JsonCombinedDeparturesRenderer.BuildModel(
      Parameters.Mode,
      Parameters.LeftFileDisplayName,
      alignedRows,
      xlsxRows,
      columns);
  }

  public void Export(FilePath outputFilePath)
  {
    // Extraction and alignment run before the extension is checked, so an unsupported extension
    // fails only after that work.
    var extractionResults = ExtractAll(DeparturesExportScope.Changes);
    var alignedRows = AlignRows(extractionResults);
    var columns = UniquifyHeaders(extractionResults.Select((r, i) => new DepartureColumn(i, r.DisplayName)).ToList());

    var exportDisplayName = GetExportDisplayName();

    // Document annotations mapped to aligned-row indices.
    var annotations = BuildRowAnnotations(alignedRows);

    // Resolved for both formats; the xlsx renderer also receives this docx template.
    var docxTemplate = ResolveCombinedTemplate(Parameters.DocxTemplateFilePath);

    switch (outputFilePath.Extension)
    {
    case FileExtension.Docx:
    {
      var docxRows = BuildDocxRows(alignedRows, extractionResults);
      var renderer = new DocxCombinedDeparturesRenderer((string)docxTemplate);
      renderer.Render(docxRows, columns, exportDisplayName, outputFilePath, annotations);
      break;
    }

    case FileExtension.Xlsx:
    {
      if (XlsxRenderer == null)
      {
        throw new InvalidOperationException("Xlsx renderer is required for combined departures xlsx export.");
      }

      var xlsxRows = BuildXlsxRows(alignedRows, extractionResults);

      XlsxRenderer.Export(
        docxTemplate,
        xlsxRows,
        columns,
        outputFilePath,
        annotations);
      break;
    }

    default:
      throw new InvalidCaseException(outputFilePath.Extension);
    }
  }

  /// <summary>
  ///   Project the combined-table review model (leading-paragraph comments mapped to aligned-row
  ///   indices) into per-row annotations for the Remarks column / xlsx notes.
  /// </summary>
  private IReadOnlyList<IReadOnlyList<CombinedDeparturesReviewAnnotation>> BuildRowAnnotations(
    IReadOnlyList<AlignedDepartureEntryRow> alignedRows)
  {
    // The result always has one entry per aligned row, in the same order, so renderers can index
    // it by row.
    var emptyAnnotations = Array.Empty<CombinedDeparturesReviewAnnotation>();
    var annotations = Parameters.Annotations;
    if (annotations is null || annotations.Count <= 0)
    {
      return alignedRows.Select(_ => (IReadOnlyList<CombinedDeparturesReviewAnnotation>)emptyAnnotations).ToList();
    }

    // Annotations with a row key are matched by that key; the rest are matched by original
    // paragraph index, and annotations with neither are never attached.
    var annotationsByRowKey = annotations
      .Where(a => !string.IsNullOrEmpty(a.RowKey))
      .ToLookup(a => a.RowKey!);
    var annotationsByParagraph = annotations
      .Where(a => string.IsNullOrEmpty(a.RowKey) && a.OriginalParagraphIndex.HasValue)
      .ToLookup(a => a.OriginalParagraphIndex!.Value);
    // Counts how many aligned rows come from each original paragraph index.
    var serializedParagraphIndices = alignedRows
      .Where(r => r.OriginalParagraphIndex.HasValue)
      .GroupBy(r => r.OriginalParagraphIndex!.Value)
      .ToDictionary(g => g.Key, g => g.Count());

    return alignedRows
      .Select(row =>
      {
        var rowAnnotations = new List<CombinedDeparturesReviewAnnotation>();
        var rowKey = row.RowKey;
        if (rowKey is not null && annotationsByRowKey.Contains(rowKey))
        {
          rowAnnotations.AddRange(annotationsByRowKey[rowKey]);
        }

        // Paragraph-matched annotations are attached only when exactly one row has that paragraph.
        // If paragraph 5 appears in two rows, the count is 2, and neither row gets them. A row can
        // receive both key-matched and paragraph-matched annotations.
        if (row.OriginalParagraphIndex is { } paragraph
            && annotationsByParagraph.Contains(paragraph)
            && serializedParagraphIndices.GetValueOrDefault(paragraph) == 1)
        {
          rowAnnotations.AddRange(annotationsByParagraph[paragraph]);
        }

        // Rows without annotations share the single empty array instance.
        return rowAnnotations.Count > 0
          ? (IReadOnlyList<CombinedDeparturesReviewAnnotation>)rowAnnotations
          : emptyAnnotations;
      })
      .ToList();
  }
}
