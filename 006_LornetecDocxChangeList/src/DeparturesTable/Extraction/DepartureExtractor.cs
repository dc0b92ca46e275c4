using System.IO;
using System.Linq;
using log4net;
using Lornetec.Docx.ChangeList.DeparturesTable.Json;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction;

/// <summary>
/// Facade that extracts departure entries from a document by loading changes/comments
/// reports, building the departure lookup tables, and orchestrating
/// the <see cref="DepartureEntryBuilder"/> and <see cref="DepartureEntryEnricher"/>
/// pipeline stages.
/// </summary>
public sealed class DepartureExtractor
{
  static readonly ILog Logger = LogManager.GetLogger(typeof(DepartureExtractor));

  readonly DepartureEntryBuilder _builder;
  readonly DepartureEntryEnricher _enricher;
  readonly DepartureExtractionContext _context;

  /// <summary>
  /// Initialises the extractor, loading changes/comments reports and building
  /// the departure lookup tables.
  /// </summary>
  public DepartureExtractor(DepartureExtractionParameters parameters, DepartureExtractionContext context)
  {
    _context = context;

    // The changes report is loaded once here and shared: the builder and enricher both look up the
    // same token dictionary and move groups.
    var changesReport = LoadChangesReport(parameters.ChangesReportPath);
    var departuresDictionary = BuildDeparturesDictionary(changesReport);
    var moveGroups = BuildMoveGroups(changesReport);

    _builder = new DepartureEntryBuilder(parameters, _context.ExtendedClauses, departuresDictionary, moveGroups);
    _enricher = new DepartureEntryEnricher(departuresDictionary, moveGroups, LoadCommentsReport(parameters.CommentsReportPath));
  }

  /// <summary>
  /// Extracts deduplicated departure entries for the given document mode.
  /// </summary>
  public List<DepartureEntry> Extract(DepartureExtractionMode mode, DeparturesExportScope scope)
  {
    var items = _builder.Build(_context.ExtendedClauses, mode, scope);
    return _enricher.Enrich(items, scope).ToList();
  }

  // The extended clauses come from the injected context and are reused by the caller,
  // so the extractor does not own or parse ClausesData.
  internal IReadOnlyList<ExtendedClauseInfo> ExtendedClauses => _context.ExtendedClauses;

  static List<ChangesReportItem> LoadChangesReport(string? changesReportPath)
  {
    // A missing or unreadable report yields an empty list rather than an exception, so extraction
    // still runs with no departures found.
    if (changesReportPath == null)
      return new List<ChangesReportItem>();
    try
    {
      return File.ReadAllText(changesReportPath).FromJson<List<ChangesReportItem>>()!;
    }
    catch
    {
      Logger.Warn("Failed to parse changes report from " + changesReportPath);
    }

    return new List<ChangesReportItem>();
  }

  static List<CombinedDeparturesCommentDto> LoadCommentsReport(string? commentsReportPath)
  {
    if (commentsReportPath == null)
      return new List<CombinedDeparturesCommentDto>();
    try
    {
      // Comments sharing an Id are collapsed to the first one in file order, so a duplicated
      // comment appears once in the table.
      return File.ReadAllText(commentsReportPath).FromJson<List<CombinedDeparturesCommentDto>>()!.GroupBy(
        comment => comment.Id).Select(
          group => group.First()).ToList();
    }
    catch
    {
      Logger.Warn("Failed to parse comments report from " + commentsReportPath);
    }

    return new List<CombinedDeparturesCommentDto>();
  }

  static Dictionary<string, ChangesReportItem> BuildDeparturesDictionary(IEnumerable<ChangesReportItem> changesReport)
  {
    // Each token id maps to the change that lists it; a change without token ids contributes
    // nothing, and when two changes share a token the dictionary keeps one and skips the rest
    // instead of throwing.
    return changesReport.SelectMany(
                item => item.TokenIds.EmptyIfNull(), (item, tokenId) => (tokenId, change: item))
               .ToDictionaryIgnoringDoubles(item => item.tokenId, item => item.change);
  }

  static Dictionary<string, List<ChangesReportItem>> BuildMoveGroups(IEnumerable<ChangesReportItem> changesReport)
  {
    // Only changes with a non-empty move name are grouped, so each group holds the parts of one
    // moved text keyed by that name.
    return changesReport.Where(item => !string.IsNullOrEmpty(item.MoveName)).GroupBy(item => item.MoveName!).ToDictionary(
      group => group.Key,
      group => group.ToList());
  }
}
