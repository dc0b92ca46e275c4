using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>
/// The two-phase preview surface read from the virtual matter: the start-revision kind menu with each kind's
/// discloseable consequence list, and the discard disclosure with the revision's exact bundle operations and
/// output-set changes.
/// </summary>
internal static class RevisionPreviews {
  /// <summary>
  /// The resource is parsed once and shared, so callers must clone it before making changes.
  /// </summary>
  internal static readonly Lazy<JsonObject> ExampleMatter = new(() => {
    using Stream s = typeof(RevisionPreviews).Assembly.GetManifestResourceStream("Lornetec.Bind.Engine.Views.Finalised.bindjson")
        ?? throw new InvalidOperationException("Finalised.bindjson is not embedded");
    return JsonNode.Parse(s)!["matter"]!.AsObject();
  });

  private static readonly (string Key, Func<string, bool> Is)[] PolicyExampleKeys = [
    ("additions", key => key.StartsWith("revisionAdditions_", StringComparison.Ordinal)),
    ("removals", key => key.StartsWith("revisionRemovals_", StringComparison.Ordinal)),
    ("renumberOnContinuation", key => key is "revisionRenumbered" or "revisionNumbersKept"),
    ("replacement", key => key.StartsWith("revisionVersions_", StringComparison.Ordinal)),
    ("outputs", key => key.StartsWith("revisionOutput_", StringComparison.Ordinal)),
  ];

  /// <summary>
  /// The start-revision menu for one pack: every kind with its commit verdict and its consequence lines, composed from the
  /// same rule-pack fields <see cref="Consequences"/> reads.
  /// </summary>
  public static StartRevisionPreviewDto Start(ViewMatter view, OperationEngine ops, RevisionStartPreviewRequest request) {
    ViewBundle bundle = view.Bundle(request.BundleId);
    RulePack pack = view.PackOf(bundle);
    // Consequences are measured against the latest finalised numbering, or against the current
    // numbering when nothing is finalised yet.
    NumberingDto previous = bundle.Latest is { } latest ? view.FinalisedNumbering(bundle, latest) : view.NumberingOf(bundle);
    // ConcurrentVariant is always listed, and ContinueSeries only when continuations are allowed;
    // each listed kind is still checked by CanApply.
    IEnumerable<RevisionKind> menu = pack.ChangePolicy.Continuations == ChangePolicyContinuations.Allowed
        ? [RevisionKind.ContinueSeries, RevisionKind.ConcurrentVariant]
        : [RevisionKind.ConcurrentVariant];

    return new StartRevisionPreviewDto {
      Kinds = menu.Select(kind => {
        PolicyCheckDto verdict = ops.CanApply(new JsonObject {
          ["scope"] = "bundle", ["target"] = new JsonObject { ["bundleId"] = bundle.Id },
          ["kind"] = "startRevision", ["payload"] = new JsonObject { ["kind"] = MatterJson.Wire(kind) }, ["origin"] = "manual",
        });
        return new StartRevisionPreviewKindDto {
          Kind = kind,
          Allowed = verdict.Allowed,
          ReasonKey = verdict.Allowed ? null : verdict.ReasonKey,
          NoteRequired = kind == RevisionKind.ContinueSeries && pack.ChangePolicy.NoteRequired ? true : null,
          Consequences = Consequences(view, ops.Snapshot, bundle, pack, previous, kind, request.UseLatest == true),
        };
      }).ToList(),
    };
  }

  /// <summary>
  /// Example consequence lines for one rule pack: the embedded example matter with the given pack placed first (replacing
  /// any pack of the same id) and assigned to every bundle, read against its trial bundle — the continuation lines split
  /// by policy field, plus the concurrent-variant lines under "continuations".
  /// </summary>
  public static IReadOnlyDictionary<string, IReadOnlyList<ChangeItemDto>> PolicyExamples(JsonObject rulePack) {
    string packId = MatterJson.Str(rulePack, "id");
    // The lazy example is shared by every call, so each call edits its own clone.
    JsonObject matter = ExampleMatter.Value.DeepClone().AsObject();
    JsonArray packs = MatterJson.Items(matter, "rulePacks");
    // The matches are copied to a list first, so the array is not changed while it is being
    // enumerated.
    foreach (JsonObject duplicate in packs.OfType<JsonObject>().Where(p => MatterJson.Str(p, "id") == packId).ToList()) {
      packs.Remove(duplicate);
    }
    // A JsonNode can belong to only one parent, so the caller's pack is cloned before it is
    // inserted.
    packs.Insert(0, rulePack.DeepClone());
    foreach (JsonObject target in MatterJson.Objects(matter, "bundles")) {
      // Every bundle gets the pack, so PackOf("trial") resolves to the pack under test.
      target["rulePackId"] = packId;
    }
    ViewMatter view = ViewMatter.Of(matter);
    ViewBundle bundle = view.Bundle("trial");
    RulePack pack = view.PackOf(bundle);
    // This relies on the embedded trial bundle having a finalised revision.
    NumberingDto previous = view.FinalisedNumbering(bundle, bundle.Latest!);
    IReadOnlyList<ChangeItemDto> additions = pack.ChangePolicy.Continuations == ChangePolicyContinuations.Allowed
        ? Consequences(view, matter, bundle, pack, previous, RevisionKind.ContinueSeries, useLatest: false)
        : [];
    // Each key gets the addition lines whose kind matches its test; for example,
    // "revisionOutput_substituteBundle" goes under "outputs".
    Dictionary<string, IReadOnlyList<ChangeItemDto>> examples = PolicyExampleKeys
        .ToDictionary(f => f.Key, f => (IReadOnlyList<ChangeItemDto>)additions.Where(c => f.Is(c.Kind)).ToList());
    // "continuations" is not one of the keys above, so this adds the concurrent-variant lines
    // without replacing any of them.
    examples["continuations"] = Consequences(view, matter, bundle, pack, previous, RevisionKind.ConcurrentVariant, useLatest: false);
    return examples;
  }

  /// <summary>
  /// The disclosable lines for one kind against one bundle and numbering. Shared by <see cref="Start"/> and
  /// <see cref="PolicyExamples"/>, so both show the same sentences.
  /// </summary>
  public static IReadOnlyList<ChangeItemDto> Consequences(
      ViewMatter view, JsonObject snapshot, ViewBundle bundle, RulePack pack, NumberingDto previous, RevisionKind kind, bool useLatest) {
    ChangePolicy policy = pack.ChangePolicy;
    if (kind == RevisionKind.ConcurrentVariant) {
      return [
        Line(policy.Numbering == ChangePolicyNumbering.SameAsSeries ? "revisionIdentifiersKept" : "revisionRenumberedFromOne"),
        Line("revisionSupersededDropped"),
        .. (useLatest ? new[] { Line("revisionLatestVersions") } : []),
      ];
    }
    // Under CreateNew no identifier is predicted, so the additions line carries no "first"
    // parameter.
    string? first = policy.Additions == ChangePolicyAdditions.CreateNew ? null : FirstNewIdentifier();
    List<ChangeItemDto> lines = [];
    lines.Add(Line("revisionAdditions_" + ViewJson.Name(policy.Additions), first is null ? null : new() { ["first"] = first }));
    lines.Add(Line("revisionRemovals_" + ViewJson.Name(policy.Removals)));
    lines.Add(Line(policy.RenumberOnContinuation ? "revisionRenumbered" : "revisionNumbersKept"));
    lines.Add(Line("revisionVersions_" + ViewJson.Name(policy.Replacement)));
    // The output line follows the renumber flag, so it always agrees with the line above.
    lines.Add(Line(policy.RenumberOnContinuation ? "revisionOutput_substituteBundle" : "revisionOutput_fullBundle"));
    lines.AddRange(policy.Outputs.Select(o => Line("revisionOutput_" + ViewJson.Name(o))));
    return [.. lines];

    string? FirstNewIdentifier() {
      // The prediction clones the matter and inserts a probe entry: the real command only numbers on apply, but the
      // preview runs in memory against a copy, so the number is knowable ahead of commit.
      JsonObject clone = snapshot.DeepClone().AsObject();
      JsonObject predicted = MatterJson.Bundle(clone, bundle.Id);
      predicted["state"] = "revising";
      predicted["revisionKind"] = "continueSeries";
      JsonObject root = predicted["root"]!.AsObject();
      DropTarget placement = Tree.PlacementFor(predicted, root, MatterJson.PackOf(clone, predicted), new DropTarget(DropKind.Section, MatterJson.Str(root, "id")));
      // The id must match the library item below and the row lookup afterwards, or the probe's row
      // is never found and no first identifier is shown.
      Tree.InsertEntries(root, [new JsonObject { ["id"] = "\0probe", ["documentId"] = "\0probe", ["state"] = "included" }], placement, "");
      // A real prediction needs a real document, so the probe registers one in the library.
      JsonObject probeSource = new() {
        ["id"] = "\0probe", ["source"] = new JsonObject { ["kind"] = "local", ["path"] = "" },
        ["sourceId"] = "", ["title"] = "",
        ["versions"] = new JsonArray(new JsonObject { ["version"] = 1, ["sha256"] = "" }), ["adoptedVersion"] = 1, ["pageCount"] = 1, ["ocr"] = "notNeeded",
      };
      MatterJson.Items(clone, "library").Add(probeSource);
      ViewMatter predictedView = view.As(clone);
      NumberingRowDto? row = predictedView.NumberingAgainst(predictedView.Bundle(bundle.Id), previous).Rows.FirstOrDefault(r => r.EntryId == "\0probe");
      string? label = row?.AgainstPrevious ?? row?.Label; // the probe's column, whichever variant of the same answer
      return label?.Split('–')[0] is { Length: > 0 } shown ? shown : null; // "6 – 7" → 6 (the EN DASH separator)
    }
  }

  /// <summary>The discard disclosure: the bundle's exact later operations and output-set changes.</summary>
  public static DiscardPreviewDto Discard(ViewMatter view, OperationEngine ops, string bundleId) {
    ViewBundle bundle = view.Bundle(bundleId);
    // This is 0 when the bundle has no finalised revision.
    int finalNumber = bundle.Latest?.Number ?? 0;
    (long Tx, IReadOnlyList<Op> Ops)? revision = bundle.State == BundleState.Revising ? ops.RevisionOps(bundle.Id) : null;
    // When the bundle is not revising, no revision transaction exists and the floor is
    // long.MaxValue, which in effect leaves LibraryChanges empty.
    long floorTx = revision?.Tx ?? long.MaxValue;
    IReadOnlyList<Op> rawOps = revision?.Ops ?? [];
    List<ViewOp> ownOps = rawOps.Select(o => view.Op(o.Id)).ToList();
    HistoryTransition[] entryTransitions = [HistoryTransition.AddEntry, HistoryTransition.EnsureEntryForDocument];
    // Only AddEntry and EnsureEntryForDocument history records place an op in the log for this
    // comparison.
    long TxOf(ViewOp c) => TxOfOp(view, c, entryTransitions);
    // A matter or library op is carried onto both only if it was logged at or after the revision's
    // start and reaches this bundle's outputs.
    bool CarriesOntoBoth(ViewOp o) => (o.Scope is OperationScope.Matter or OperationScope.Library)
        && TxOf(o) >= floorTx && view.OutputReach(bundle, o);
    IEnumerable<ViewOp> libraryOps = view.Ops.Where(CarriesOntoBoth);

    return new DiscardPreviewDto {
      FinalNumber = finalNumber,
      BundleOps = [.. ownOps.Where(o => o.GroupId is null).Select(ChangeItem)],
      Groups = [.. ownOps.Where(o => o.GroupId is not null).GroupBy(o => o.GroupId!)
          .Where(g => view.Op(g.Key) is not null)
          .Select(g => OpLine("addEntriesGroup", new Dictionary<string, object?> { ["count"] = g.Count(), ["bundle"] = bundle.Name }, view.Op(g.Key)))],
      LibraryChanges = [.. libraryOps.Select(ChangeItem)],
    };

    ChangeItemDto ChangeItem(ViewOp o) {
      switch (o.Kind) {
        case "startRevision":
          return OpLine("startRevision", new() { ["number"] = finalNumber }, o);
        case "addEntries": // list-scope add
          // Each title falls back to the raw document id and then to an empty string.
          return OpLine("addEntry", new() { ["title"] = string.Join(", ", MatterJson.Items(o.Payload, "documentIds").Select(i => view.Doc((string)i!)?.Title ?? (string?)i ?? "")) }, o);
        case "addVersionEntry": {
          Entry? entry = ViewTree.FindEntry(bundle.Root, o.PayloadString("entryId"));
          string title = entry is null ? "" : view.EntryTitle(entry);
          // A missing sourceVersion is shown as version 0.
          return OpLine("addVersionEntry", new() { ["title"] = title, ["version"] = MatterJson.Int(o.Payload, "sourceVersion") ?? 0 }, o);
        }
        default:
          return o.IsRedaction ? FinalisePreviewView.ChangeItem(view, o) : OpLine("operation", FinalisePreviewView.ParamsOf(o), o);
      }
    }
  }

  private static ChangeItemDto OpLine(string kind, Dictionary<string, object?> parameters, ViewOp op) => new() { Kind = kind, Params = parameters, OperationId = op.Id };

  private static ChangeItemDto Line(string kind, Dictionary<string, object?>? parameters = null) => new() { Kind = kind, Params = parameters ?? new Dictionary<string, object?>() };

  /// <summary>
  /// A bundle op's position in the log: the transaction of its latest history record with one of the given transitions,
  /// or for a group the latest of its children; -1 when there is none.
  /// </summary>
  private static long TxOfOp(ViewMatter view, ViewOp c, HistoryTransition[] reads) => c.IsGroup
      ? view.ChildrenOf(c.Id).Select(p => TxOfOp(view, p, reads)).DefaultIfEmpty(-1).Max()
      : c.History.LastOrDefault(h => reads.Contains(h.Transition))?.TxId ?? -1;
}
