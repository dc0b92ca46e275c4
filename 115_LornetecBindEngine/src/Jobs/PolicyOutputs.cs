/*
 * Assembles the contents of a bundle's export package: the table kinds a view and bundle produce,
 * the page cuts for per-document and covering-page outputs, plain-text tables and an audit report.
 * PagesOf supplies the cuts and the optional merged bytes. UnsafePages runs them through Hits
 * against the search terms, and callers can send the same cuts to CutAsync. Of builds tables from
 * the bundle's numbering rows and scores each one with Hits. AuditReport takes its source rows
 * from Sources for a bundle with no final and from Redactions for a finalised one. CutAsync and
 * WriteAsync dispatch a worker task with a scratch outDir under Root/tmp/taskId, map its outcome
 * to adopted artefacts, cancellation or GenerateException, and remove the scratch directory
 * afterwards.
 */
using System.Globalization;
using System.Text;
using Lornetec.Bind.Engine.Operations.Kinds;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Engine.Workers;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using static Lornetec.Bind.Engine.Jobs.TaskOutcomes;
using static Lornetec.Bind.Engine.Views.ExportViews;
using static Lornetec.Bind.Engine.Views.FinalisePreviewView;
using static Lornetec.Bind.Engine.Views.ViewJson;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>The outputs a bundle package contains: their page cuts, tables, audit report and written files.</summary>
internal static class PolicyOutputs
  {
  /// <summary>Kinds written as text tables.</summary>
  private static readonly IReadOnlySet<OutputKind> TableKinds = new HashSet<OutputKind>
    { OutputKind.Concordance, OutputKind.RemovedPages, OutputKind.NoticeOfChanges, OutputKind.ExhibitList,
      OutputKind.ProductionLog };

  /// <summary>Covering-page kinds, each cut once from the bundle's added pages.</summary>
  private static readonly IReadOnlySet<OutputKind> CoverIndex = new HashSet<OutputKind>
    { OutputKind.Index, OutputKind.Cover };

  /// <summary>Kinds written once per document.</summary>
  public static readonly IReadOnlySet<OutputKind> PerDocument = new HashSet<OutputKind>
    { OutputKind.Marked, OutputKind.Original };

  /// <summary>Kinds that are not written.</summary>
  public static readonly IReadOnlySet<OutputKind> Unwritable = new HashSet<OutputKind>
    { OutputKind.Schedule, OutputKind.OutsideInSchedule, OutputKind.PolicyTables, OutputKind.FiledBundle,
      OutputKind.Workbook };

  /// <summary>The table kinds one view of one bundle produces, each once.</summary>
  public static IReadOnlyList<OutputKind> KindsOf (ViewMatter view, ViewBundle bundle) =>
    OutputsFor (view, bundle).Where (TableKinds.Contains).Distinct ().ToList ();

  /// <summary>The bundle's outputs other than the receipt and the per-document kinds, by kind.</summary>
  public static IReadOnlyDictionary<OutputKind, string> Singles (IEnumerable<(OutputKind Kind, string Text)> outputs) =>
    outputs.Where (o => o.Kind != OutputKind.Receipt && !PerDocument.Contains (o.Kind))
      .ToDictionary (o => o.Kind, o => o.Text);

  /// <summary>The page cuts of one bundle's per-document and covering-page outputs, and the merged bundle's bytes
  /// when the bundle itself is among its outputs.</summary>
  public static (IReadOnlyList<Cut> Cuts, byte[]? Merged) PagesOf (
    ViewMatter view, ViewBundle bundle, string @base)
    {
    // One numbering supplies the exhibited documents and the count of cover plus index pages,
    // which Parts hands to OutputParts.PerDocument with each name pattern.
    var numbering = view.NumberingOf (bundle);
    var exhibited = ExportViews.Documents (numbering);
    var covering = numbering.CoverPages + numbering.IndexPages;
    var kinds = OutputsFor (view, bundle);
    // Cuts follow the order in which OutputsFor lists the kinds. Merged is loaded from the "{id}"
    // parts only when Bundle is among the kinds; otherwise it is null.
    return (kinds.SelectMany (kind => PartsOf (kind))
             .ToList (), kinds.Contains (OutputKind.Bundle)
             ? OutputParts.LoadFile (exhibited, Parts ("{id}"))
             : null);

    // Each part's rendered name is passed through SafeName before it is used.
    IEnumerable<OutputPart> Parts (string pattern) =>
      OutputParts.PerDocument (covering, exhibited, pattern).Select (p => p with {Name = SafeName (p.Name)});

    // Marked uses the pack's file-name pattern, or "{nn}_{title}" when the pack has none, and
    // Original uses "{id}". Index and Cover each give at most one cut, built from the bundle's
    // added pages and named base + " - " + Name(kind) + ".pdf", and only when OutputParts.Of
    // returns a part. Every other kind yields no cut.
    IEnumerable<Cut> PartsOf (OutputKind kind) => kind switch
      {
      OutputKind.Marked => Parts (view.PackOf (bundle).ChangePolicy.FileNamePattern ?? "{nn}_{title}")
        .Select (p => new Cut (kind, p)),
      OutputKind.Original => Parts ("{id}")
        .Select (p => new Cut (kind, p)),
      _ when CoverIndex.Contains (kind) &&
             OutputParts.Of (exhibited, FinalisePreviewView.Added (view, bundle), @base + " - " + Name (kind) + ".pdf") is { } part =>
        [new Cut (kind, part)],
      _ => []};
    }

  /// <summary>The search-term hits in the names of a bundle's cuts and in the merged bundle's text, per kind, with the
  /// file-name pattern's hits for marked documents; kinds without any hit are left out.</summary>
  public static IReadOnlyList<(OutputKind Kind, IReadOnlyList<string> Hits, IReadOnlyList<string> PatternHits)>
    UnsafePages (ViewMatter view, ViewBundle bundle, CompiledQuery written)
    {
    // An empty base keeps the package's base name out of the cover and index cut names, so only
    // the kind's name is searched there.
    var (cuts, merged) = PagesOf (view, bundle, "");
    // This is the same pattern, with the same fallback, that PagesOf uses to name marked cuts, so
    // the pattern itself is checked as well as the names it produced.
    IReadOnlyList<string> patternHits = FieldTerms.PackHits (view.PackOf (bundle).ChangePolicy.FileNamePattern ?? "{nn}_{title}", written);
    // The names of all cuts of one kind are joined by newlines and searched once per kind. Pattern
    // hits are attached only to the Marked group.
    var named = cuts.GroupBy (p => p.Kind)
      .Select (g => (g.Key, (IReadOnlyList<string>)Hits (string.Join ('\n', g.Select (p => p.Part.Name)), written),
               g.Key == OutputKind.Marked ? patternHits : Array.Empty<string> ()));
    // The merged bytes are decoded as UTF-8 and searched as a single text under the Bundle kind,
    // with no pattern hits.
    IEnumerable<(OutputKind, IReadOnlyList<string>, IReadOnlyList<string>)> whole = merged is null ? []
      : [(OutputKind.Bundle, Hits (Encoding.UTF8.GetString (merged), written), Array.Empty<string> ())];
    // A group is kept when it has a name hit (Item2) or a pattern hit (Item3).
    return [..named.Concat (whole).Where (p => p.Item2.Count > 0 || p.Item3.Count > 0)];
    }

  /// <summary>Writes the cuts out of a bundle through an export worker and adopts each output into the artefact
  /// store.</summary>
  public static async Task<IReadOnlyList<string>> CutAsync (
    GenerateOptions options, string taskId, string bundlePath, IReadOnlyList<Cut> files, CancellationToken ct)
    {
    // With no cuts, nothing is dispatched and no scratch directory is named.
    if (files.Count == 0) return [];
    var outDir = Path.Combine (options.Root, "tmp", taskId);
    // The timeout grows with size: 30 seconds plus 0.1 per page, so cuts totalling 200 pages get
    // 50 seconds. The cuts' page runs are joined with '|', giving the worker one entry per cut, in
    // order.
    var spec = TaskSpec.Of (taskId, "export.write", TimeSpan.FromSeconds (30 + 0.1 * files.Sum (f => f.Part.Pages)),
      new Dictionary<string, string> {["outDir"] = outDir, ["pages"] = string.Join ('|', files.Select (f => f.Part.RunsText))},
      new TaskInput[] {new (Path.GetFileName (bundlePath), bundlePath)});
    // The try wraps both dispatch and adoption, so outDir is removed after success, failure,
    // cancellation or any thrown exception.
    try
      {
      var store = new ArtefactStore (options.Root);
      var outcome = await options.Run (new DispatchRequest (spec, PriorityClass.P1), ct).ConfigureAwait (false);
      switch (outcome)
        {
        // Success requires exactly one output per requested cut. A different count falls through
        // to the default case and is reported as WORKER_ENGINE. Outputs are adopted in the order
        // the worker returns them.
        case TaskEvent.Completed completed when completed.Outputs.Length == files.Count:
          return [..completed.Outputs.Select (store.Adopt)];
        // The "cancelled" key becomes OperationCanceledException. Other failures keep their key
        // through JobKeyOf and use the details, or the key if there are none, as the message.
        case TaskEvent.Failed {ErrorKey: "cancelled"}: throw new OperationCanceledException ();
        case TaskEvent.Failed f: throw new GenerateException (JobKeyOf (f.ErrorKey), taskId + ": " + (f.Details ?? f.ErrorKey));
        // Any other event, including a count mismatch, reports the event's runtime type name.
        default: throw new GenerateException (JobErrorKey.WORKER_ENGINE, taskId + " ended " + ((object)outcome).GetType ().Name);
        }
      }
    finally {EngineScratch.Remove (outDir);}
    }

  /// <summary>Converts text through a worker in the task's scratch space and adopts its single output.</summary>
  public static async Task<string> WriteAsync (GenerateOptions options, string taskId, string text, CancellationToken ct)
    {
    var store = new ArtefactStore (options.Root);
    var bytes = Encoding.UTF8.GetBytes (text);
    // The text is stored first as UTF-8 bytes, and the worker reads it from the store's path for
    // that entry.
    var input = store.Put (bytes);
    var outDir = Path.Combine (options.Root, "tmp", taskId);
    // Unlike CutAsync, the timeout here is a fixed 60 seconds whatever the text's size.
    var spec = TaskSpec.Of (taskId, "convert.text", TimeSpan.FromSeconds (60),
      new Dictionary<string, string> {["outDir"] = outDir, ["format"] = "txt"},
      new TaskInput[] {new (input, store.PathOf (input))});
    try
      {
      // The convert request carries the input's byte length alongside the spec.
      var outcome = await options.Run (DispatchRequest.Convert (spec, PriorityClass.P1, bytes.Length), ct).ConfigureAwait (false);
      switch (outcome)
        {
        // Exactly one output is required; zero or several fall to the default case and throw
        // WORKER_ENGINE.
        case TaskEvent.Completed {Outputs: {Length: 1} outputs}: return store.Adopt (outputs[0]);
        case TaskEvent.Failed {ErrorKey: "cancelled"}: throw new OperationCanceledException ();
        case TaskEvent.Failed failed: throw new GenerateException (JobKeyOf (failed.ErrorKey), taskId + ": " + (failed.Details ?? failed.ErrorKey));
        default: throw new GenerateException (JobErrorKey.WORKER_ENGINE, taskId + " ended " + ((object)outcome).GetType ().Name);
        }
      }
    finally {EngineScratch.Remove (outDir);}
    }

  /// <summary>The ids of the search terms that match the text.</summary>
  public static List<string> Hits (string text, CompiledQuery written) =>
    written.Criteria.OfType<Criterion.Term> ()
      .Where (t => Matcher.Ranges ([text], static (_, _) => false, written with {Criteria = [t]})
        .Any ())
      .Select (t => t.Id)
      .Distinct (StringComparer.Ordinal)
      .ToList ();

  /// <summary>The tables a bundle writes, each with its text and the search terms it contains.</summary>
  public static IReadOnlyList<PolicyTable> Of (ViewMatter view, ViewBundle bundle, CompiledQuery written)
    {
    // A row counts as added when it has a label now or had a previous one, so removed rows that
    // were once numbered are included.
    var numbering = view.NumberingOf (bundle);
    var added = numbering.Rows.Where (r => !string.IsNullOrEmpty (r.Label) || r.Previous is not null).ToList ();
    // Changed stays empty when the bundle has no latest final, because every row's test also
    // requires bundle.Latest. Unchanged, Inserted and Kept rows are left out.
    var changed = added.Where (r => r.Status is not (NumberingRowStatus.Unchanged or NumberingRowStatus.Inserted
      or NumberingRowStatus.Kept) && bundle.Latest is not null).ToList ();
    // Substitutions come from the concordance against the latest final's number and are already
    // formatted as lines.
    var substituted = bundle.Latest is null ? [] :
      ChangesView.Of (view, bundle, bundle.Latest.Number).Concordance
      .Where (c => c.Kind == "substituted")
      .Select (c => $"substituted    {c.EntryTitle}    {c.From} -> {c.To}").ToList ();
    var tables = new List<PolicyTable> ();
    // KindsOf has already filtered to table kinds and removed duplicates, so each kind yields one
    // table. Concordance and NoticeOfChanges share the same lines. RemovedPages lists changed rows
    // with four statuses. ExhibitList and ProductionLog list labelled rows with their page count,
    // for example "3 pages" or "1 page".
    tables.AddRange (KindsOf (view, bundle)
      .Where (TableKinds.Contains)
      .Select (kind => kind switch {
        OutputKind.Concordance or OutputKind.NoticeOfChanges => Table (view, bundle, kind, [..changed.Select (Line), ..substituted],
          "No issued page changes its number."),
        OutputKind.RemovedPages => Table (view, bundle, kind, [..changed.Where (r => r.Status is NumberingRowStatus.Removed
          or NumberingRowStatus.Orphaned or NumberingRowStatus.Skipped or NumberingRowStatus.Unincluded)], Line, "No pages removed."),
        _ => Table (view, bundle, kind, [..added.Where (r => !string.IsNullOrEmpty (r.Label))], r => $"{r.Label}    {r.Title}    {Invariant (r.PageCount)} {(r.PageCount == 1 ? "page" : "pages")}", "Nothing numbered.")}).
      Select (t => new PolicyTable (t.Kind, t.Text, Hits (t.Text, written))));
    // Each table's hits are computed over its full text, including its heading and the matter and
    // bundle names.
    return tables;
    }

  /// <summary>The audit report: what was sent, to whom and where, the rule pack as it stood, and each source's
  /// version, hash and redactions.</summary>
  public static string AuditReport (ViewMatter view, ViewBundle bundle, ExportRequestDto r, string audienceId,
    IReadOnlyList<string> recipients, string destination, string date,
    IReadOnlyList<ValidationIssueDto> acknowledged)
    {
    // FinalOf may return null; every use of final below allows for that.
    var final = FinalOf (bundle, r);
    var pack = view.PackOf (bundle);
    var lines = new List<string> {
      "Audit report",
      $"{Title (view, bundle, r)} - exported " + date, "",
      "Recipients: " + (recipients.Count == 0 ? "none" : string.Join (", ", recipients)),
      "Destination: " + destination};
    // A final's recorded rule pack wins. Otherwise the pack's finalised form is used, with the
    // final's RulePackVersion or else the pack's own version.
    var rulePack = final?.RulePack ?? (CustomiseRulePack.Finalised (pack) with {Version = final?.RulePackVersion ?? pack.Version});
    var customised = rulePack.CustomisedFrom;
    lines.Add ("Rule pack: " + rulePack.Name + " " + rulePack.Version + (customised is null ? ""
      : $", customised for this bundle from {customised.Id}@{customised.Version} (SHA-256 {rulePack.Sha256})"));
    // Sources, for a bundle without a final, and Redactions, for a finalised one, both yield rows
    // whose marks are summed into the removed-redactions total.
    var sources = final is null ? Sources (view, bundle, audienceId) : Redactions (view, bundle, final);
    lines.Add ("Redactions removed: " + Invariant (sources.Sum (s => s.Marks)));
    var reason = r.Reason?.Trim ();
    // A reason that is null, empty or only whitespace is left out.
    if (reason is {Length: > 0}) lines.Add ("Reason: " + reason);
    // Issues without params are printed by key alone. With params, the line names the quoted terms
    // and the audience, then either the title (for termInTitle) or the bundle field.
    foreach (var issue in acknowledged)
      lines.Add (issue.Params is null
        ? "Warning acknowledged: " + issue.Key
        : $"Warning acknowledged: {Phrase (issue.Params.GetValueOrDefault ("terms"))}, hidden from {issue.Params.GetValueOrDefault ("audience")}, is in {(issue.Key == "termInTitle" ? $"the title \"{issue.Params.GetValueOrDefault ("title")}\"" : $"the bundle's {issue.Params.GetValueOrDefault ("field")}")}");
    // A blank line separates the summary from the per-source list.
    lines.Add ("");
    lines.Add ("Sources");
    // A source without a hash reads "no document". A null version is printed as 1.
    foreach (var source in sources)
      lines.Add (source.Sha is null
        ? $"{source.Label}    {source.Title}    no document"
        : $"{source.Label}    {source.Title}    version {Invariant (source.Version ?? 1)}    {source.Sha}    {Invariant (source.Marks)} redactions");
    // The report always ends with a newline.
    return string.Join ('\n', lines) + "\n";

    static string Phrase (object? terms) // "apple", "pear": each of the validation's terms quoted.
    {
      // Serialising to a JSON element lets any list shape be enumerated. Null or a non-array value
      // gives an empty phrase.
      var element = System.Text.Json.JsonSerializer.SerializeToElement (terms);
      return element.ValueKind != System.Text.Json.JsonValueKind.Array ? ""
        : string.Join (", ", element.EnumerateArray ().Select (t => "\"" + t.GetString () + "\""));
    }
    }

  /// <summary>The numbered rows of a bundle not yet finalised, with each document's current version and hash and the
  /// marks the planned export removes.</summary>
  private static List<Source> Sources (ViewMatter view, ViewBundle bundle, string audienceId)
    {
    var numbering = view.NumberingOf (bundle);
    var exported = ExportViews.Planned (view, bundle, numbering, audienceId);
    // ToDictionary throws if two entries share an id.
    var entries = bundle.Entries.ToDictionary (e => e.Id);
    return numbering.Rows.Where (x => !string.IsNullOrEmpty (x.Label)).Select (row =>
      {
      var entry = entries.GetValueOrDefault (row.EntryId);
      // A row whose entry is missing gets a null version and hash, so the report shows it as "no
      // document".
      int? version = entry is null ? null : view.VersionOf (entry);
      // The hash is taken from the document version that matches the current version, or null if
      // none matches.
      var sha = entry is null ? null : view.Doc (entry.DocumentId)?.Versions.FirstOrDefault (v => v.Version == version)?.Sha256;
      // Marks come from the planned export's document for the same entry, or 0 if the plan has
      // none.
      return new Source (row.Label, row.Title, version, sha,
        exported.Documents?.FirstOrDefault (d => d.EntryId == row.EntryId)?.MarksRemoved ?? 0);
      }).ToList ();
    }

  /// <summary>The numbered rows of a finalised bundle, with each document's version and hash in the final and the
  /// redactions that apply to the final's audience.</summary>
  private static List<Source> Redactions (ViewMatter view, ViewBundle bundle, Final final)
    {
    var audience = view.FinalAudience (final);
    var entries = bundle.Entries.ToDictionary (e => e.Id);
    var marks = view.Marks.ToDictionary (m => m.Id);
    // Holds one "documentId@sourceVersion" string for each redaction op whose mark exists, is
    // present at the final, and applies to the final's audience. Repeats are kept so they can be
    // counted.
    var applied = view.Ops.Where (o => o.IsRedaction && o.MarkId is { } id && marks.ContainsKey (id))
      .Select (o => (Op: o, Mark: marks[o.MarkId!]))
      .Where (x => view.MarkAtFinal (x.Mark, x.Op, final) is { } at && view.AppliesSet (audience, at.Item1))
      .Select (x => x.Mark.DocumentId + "@" + Invariant (x.Mark.SourceVersion))
      .ToList ();
    return view.FinalisedNumbering (bundle, final).Rows.Where (x => !string.IsNullOrEmpty (x.Label)).Select (row =>
      {
      var doc = entries.GetValueOrDefault (row.EntryId)?.DocumentId;
      // The revision is the first content-hash key starting with the document id and '@'.
      var revision = doc is null ? null : final.ContentHashes.Keys.FirstOrDefault (k => k.StartsWith (doc + "@", StringComparison.Ordinal));
      // The version is the text after '@', so "d7@3" gives 3.
      int? version = revision is null ? null : int.Parse (revision[(revision.IndexOf ('@', StringComparison.Ordinal) + 1)..], CultureInfo.InvariantCulture);
      // The row's marks are the number of applied redactions recorded for exactly that revision.
      return new Source (row.Label, row.Title, version, revision is null ? null : final.ContentHashes[revision],
        revision is null ? 0 : applied.Count (h => h == revision));
      }).ToList ();
    }

  /// <summary>
  /// Turns each row into a line with the given formatter, then builds the table text from those
  /// lines.
  /// </summary>
  private static (OutputKind Kind, string Text) Table (ViewMatter view, ViewBundle bundle, OutputKind kind,
    IReadOnlyList<NumberingRowDto> rows, Func<NumberingRowDto, string> line, string empty) =>
    Table (view, bundle, kind, [..rows.Select (line)], empty);

  /// <summary>A table's text: its heading, the matter and bundle, the final it is set against where it lists
  /// changes, then its lines or the empty note.</summary>
  private static (OutputKind Kind, string Text) Table (ViewMatter view, ViewBundle bundle, OutputKind kind,
    IReadOnlyList<string> lines, string empty)
    {
    var text = new List<string> {Heading (kind), view.Name + " - " + bundle.Name};
    // The "Against Final" line appears only for the three change-listing kinds, and only when the
    // bundle has a latest final.
    if (kind is OutputKind.NoticeOfChanges or OutputKind.Concordance or OutputKind.RemovedPages && bundle.Latest is { } latest)
      text.Add ("Against Final " + Invariant (latest.Number));
    text.Add ("");
    text.AddRange (lines);
    // The empty note replaces the lines only when there are none.
    if (lines.Count == 0) text.Add (empty);
    return (kind, string.Join ('\n', text) + "\n");
    }

  /// <summary>
  /// Prints the status's name, the title, then the previous label and the current label, with "-"
  /// for either one that is blank. A removed row once labelled "A5" gives "… A5 -&gt; -".
  /// </summary>
  private static string Line (NumberingRowDto row) =>
    $"{Name (row.Status)}    {row.Title}    {(row.Previous is {Length: > 0} previous ? previous : "-")} -> {(row.Label.Length > 0 ? row.Label : "-")}";

  /// <summary>
  /// Any kind not listed, ProductionLog included, is headed "Production log".
  /// </summary>
  private static string Heading (OutputKind kind) => kind switch
    {
    OutputKind.Concordance => "Concordance",
    OutputKind.RemovedPages => "Pages removed",
    OutputKind.NoticeOfChanges => "Notice of changes",
    OutputKind.ExhibitList => "Exhibit list",
    _ => "Production log"};

  /// <summary>
  /// The invariant culture keeps numbers in the report and tables the same whatever the host's
  /// locale.
  /// </summary>
  private static string Invariant (int value) => value.ToString (CultureInfo.InvariantCulture);

  /// <summary>One page cut of one output kind.</summary>
  public sealed record Cut (OutputKind Kind, OutputPart Part);

  /// <summary>One source row of the audit report.</summary>
  private sealed record Source (string Label, string Title, int? Version, string? Sha, int Marks);
  }
