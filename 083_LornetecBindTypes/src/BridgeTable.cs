using System;
using System.Collections.Generic;

namespace Lornetec.Bind.Types;

/// <summary>Typed request/response of one query (`api.*`) — the drift tests' shape, and the
/// router-conformance build check: a null side means a bare call on that end.</summary>
public sealed record BindQueryShape(Type? Request, Type? Response);

/// <summary>The `api.*` command-name surface — one authoritative commands-bridge. The App WebView2,
/// the Linux WebKitGTK adapters, the UWP WebView, the C# router-conformance build-check, and the
/// drift tests all read this single source, so adding a family exercises every host at once.</summary>
public static class BindBridgeTable
{
    /// <summary><c>api.*</c> method name → typed request/response (drift tests + the
    /// conformance build check). Every dispatcher route must be present, each shape
    /// verified against what a host can return (its result contract); <c>BridgeDriftTests</c>
    /// enforces the mirror in the other direction — no orphan shapes.
    /// <c>redaction.find{Request→RedactionFindResponse}</c> — the one-shot panel/palette read-only
    /// title find: the request mirrors <c>FindBridge.FindTitle</c>'s parameters, the
    /// response is the matching <c>RedactionFindResponse</c> (the host-side find engine's result verbatim).
    /// <c>redaction.search{Request→TermSearchResultDto}</c> — term search across one
    /// or every open document; picks are transactions, picks reconcile.</summary>
    public static IReadOnlyDictionary<string, BindQueryShape> Queries { get; } =
        new Dictionary<string, BindQueryShape>
        {
            ["matter.open"] = new(typeof(MatterOpenRequest), typeof(MatterOpenResult)),
            ["matter.create"] = new(null, typeof(MatterOpenResult)),
            ["matter.createFrom"] = new(typeof(MatterCreateFromRequest), typeof(MatterOpenResult)),
            ["matter.setName"] = new(typeof(MatterSetNameRequest), null),
            // Recoverable intent + autosave plumbing (`MatterSession.Recovery`): the
            // debounced dirty.changed nudge → the silent write; the explicit `api.matter.save`
            // routes through Recovery.ManualSave (cancel pending, clear draft).
            ["matter.save"] = new(null, typeof(SaveResultDto)),
            ["matter.saveAs"] = new(typeof(SaveMatterDto), typeof(SaveResultDto)),
            ["matter.close"] = new(null, null),
            ["matter.drafts"] = new(null, typeof(IReadOnlyList<MatterDraftDto>)),
            ["matter.recent"] = new(null, typeof(IReadOnlyList<RecentMatterDto>)),
            ["matter.setPlace"] = new(typeof(MatterPlaceDto), null),
            // Right-view per-row star + remove + reveal, shared filesystem work.
            // Pick-location + store-exe (friendly path display); the packed
            // artefact opener reuses the existing `shell.openExternal` with an https vanity URL.
            ["matter.pin"] = new(typeof(MatterPinRequest), null),
            ["matter.removeRecent"] = new(typeof(MatterRemoveRecentRequest), null),
            ["matter.reveal"] = new(typeof(MatterRevealRequest), null),
            ["matter.pickLocation"] = new(typeof(MatterPickLocationRequest),
                typeof(MatterLocationDto)),
            // The pack family — read-only preview (viewer toggle, save-as
            // default, conflict) then save-as-only (prepare-then-act through the host's dialog;
            // a cancelled save leaves the matter unpacked). No Finalise — pack never locks.
            ["matter.packPreview"] = new(typeof(PackOptionsDto), typeof(PackPreviewDto)),
            ["matter.pack"] = new(typeof(PackOptionsDto), typeof(FinaliseCommitDto)),
            // Old-Bind-style typed-name delete — preview (consequences) then
            // close + Recycle + clean Save confirmation; Bind never auto-deletes.
            ["matter.deletePreview"] = new(null, typeof(DeletePreviewDto)),
            ["matter.delete"] = new(null, null),
            // The undo log — one operation family (bulk is one reversible
            // bundle; undo/redo are independent of both). Every response is an OperationResultDto
            // {revision, changed, changes} — the transaction result doubles as the refresh signal.
            ["op.submit"] = new(typeof(OperationRequestDto), typeof(OperationResultDto)),
            ["op.transition"] = new(typeof(OpTransitionRequest), typeof(OperationResultDto)),
            ["op.bulk"] = new(typeof(BulkTransitionDto), typeof(OperationResultDto)),
            ["op.undo"] = new(typeof(OpUndoRequest), typeof(OperationResultDto)),
            ["op.redo"] = new(typeof(OpRedoRequest), typeof(OperationResultDto)),
            ["op.canApply"] = new(typeof(OperationRequestDto), typeof(PolicyCheckDto)),
            // The query + export-prep seam — paginated honesty record, output-file audit,
            // input-tree validation; the audit entries write the report and consume the prepared session.
            // History search: `query` filters on the paged rows, other fields ignored.
            ["history.list"] = new(typeof(HistoryQueryDto), typeof(Page<HistoryEntryDto>)),
            // On-demand output-file audit — a fresh hash pass against the prepared
            // manifest (`AuditTargetDto` picks published or revision); old history never implies this.
            ["audit.get"] = new(typeof(AuditTargetDto), typeof(OutputAuditDto)),
            // "Save audit report": save-as dialog default `<packed>.txt`, overwrite
            // prompt on an existing .txt; writes clean prose off the prepared session + latest
            // audit .pdf links; Surface toasts success or shows the failure.
            ["audit.saveReport"] = new(typeof(AuditSaveReportRequest),
                typeof(AuditSaveReportResponse)),
            // Honesty sweep — the truthful cross-matter report (`LibraryDocumentDto`
            // doubles as the row shape: it already carries path + activity + state; an open
            // matter's row enables where no reopen is needed), and the cheap sidebar-switch
            // existence recheck the index-gone nudge pins back to honest (matter.open
            // stays the full recheck + Deferred-sample switch).
            ["library.list"] = new(typeof(LibraryQueryDto), typeof(Page<LibraryDocumentDto>)),
            ["library.document"] = new(typeof(LibraryDocumentRequest), typeof(DocumentDetailDto)),
            // Direct unlock for a NOT foreign-locked document is idempotent-success
            // (cleared + owning matter reconciled/refreshed). Foreign/unclear locks are NEVER removed:
            // the host REFUSES and returns {unlocked:false, foreignLock:true} for the surface to show the honest
            // 'Locked by' gate verbatim. Open-matter path delegates to the normal
            // lifecycle resolve (protect-OPEN-data). Disabled row/detail unlock (incl. historical) reuses
            // this — closes the surface-remove follow-up with no data loss.
            ["document.unlock"] = new(typeof(DocumentUnlockRequest), typeof(UnlockResultDto)),
            ["sources.list"] = new(null, typeof(IReadOnlyList<DocumentSourceDto>)),
            ["sources.check"] = new(typeof(SourcesCheckRequest), typeof(SourcesCheckResponse)),
            ["sources.changes"] = new(null, typeof(IReadOnlyList<SourceCheckGroupDto>)),
            ["sources.pick"] = new(typeof(SourcesPickRequest), typeof(IReadOnlyList<NewSourceDto>)),
            ["sources.preview"] = new(typeof(NewSourceDto), typeof(SourcePreviewDto)),
            ["sources.add"] = new(typeof(AddSourcesDto), typeof(AddSourcesResultDto)),
            ["bundle.list"] = new(null, typeof(IReadOnlyList<BundleSummaryDto>)),
            ["bundle.tree"] = new(typeof(BundleTreeRequest), typeof(BundleTreeDto)),
            ["bundle.numberingPreview"] = new(typeof(BundleNumberingPreviewRequest),
                typeof(NumberingDto)),
            ["bundle.validate"] = new(typeof(BundleValidateRequest), typeof(ValidationReportDto)),
            ["bundle.compare"] = new(typeof(BundleCompareRequest), typeof(ChangesDto)),
            ["bundle.details"] = new(typeof(BundleDetailsRequest), typeof(BundleDetailsViewDto)),
            ["bundle.checkDetails"] = new(typeof(BundleCheckDetailsRequest), typeof(DetailsCheckDto)),
            // The rule pack for this matter (office Numbered/Authored radios + the
            // Bundle-settings page): preview a switch before confirming; a change re-renders the
            // front matter from the KEPT source when one exists; the front-matter preview
            // renders the result for one tree position (null source when there's nothing
            // attached to render). (Matter.create's initial choice rides `MatterCreateFromRequest.RulePack`.)
            ["rulePack.switchPreview"] = new(typeof(RulePackSwitchPreviewRequest),
                typeof(RulePackSwitchPreviewDto)),
            // The same preview shape for the open matter's CUSTOMISED rule pack
            // (nothing assigned) — the app's customise-switch flow, when where it showed
            // one carried stale items. Same DTO, same UI path as switchPreview.
            ["rulePack.customisePreview"] = new(typeof(RulePackCustomisePreviewRequest),
                typeof(RulePackSwitchPreviewDto)),
            ["bundle.frontMatterPreview"] = new(typeof(BundleFrontMatterPreviewRequest),
                typeof(FrontMatterPreviewDto)),
            // First-class rule packs × audiences. The list's optional doc+version
            // pair adds the per-pack copied coversheet state (the front-matter preview's flags).
            ["rulePacks.list"] = new(typeof(RulePacksListRequest), typeof(IReadOnlyList<RulePackDto>)),
            ["rulePacks.pickCover"] = new(null, typeof(RulePacksPickCoverResponse)),
            ["rulePacks.attachCover"] = new(typeof(RulePacksAttachCoverRequest),
                typeof(CoverAttachResultDto)),
            // Live pack-manager preview + per-item policy examples (drift test)
            // + the shared neutral bundle sample (settings pages / Matter ▸ Organise).
            ["rulePacks.frontMatterPreview"] = new(typeof(RulePacksFrontMatterPreviewRequest),
                typeof(FrontMatterPreviewDto)),
            ["rulePacks.policyExamples"] = new(typeof(RulePacksPolicyExamplesRequest),
                typeof(IReadOnlyDictionary<string, IReadOnlyList<ChangeItemDto>>)),
            ["rulePacks.samplePreview"] = new(typeof(RulePacksSamplePreviewRequest),
                typeof(SampleBundlePreviewDto)),
            ["rulePacks.duplicate"] = new(typeof(RulePacksDuplicateRequest), typeof(RulePackDto)),
            ["rulePacks.create"] = new(typeof(RulePacksCreateRequest),
                typeof(RulePackImportResultDto)),
            ["rulePacks.neutralBase"] = new(null, typeof(RulePack)),
            ["rulePacks.save"] = new(typeof(RulePacksSaveRequest), typeof(RulePackImportResultDto)),
            ["rulePacks.delete"] = new(typeof(RulePacksDeleteRequest), null),
            ["settings.get"] = new(null, typeof(BindSettingsDto)),
            ["settings.set"] = new(typeof(SettingsSetRequest), null),
            ["settings.reset"] = new(null, null),
            ["settings.syncLibrary"] = new(null, typeof(LibraryStatusDto)),
            ["settings.libraryHistory"] = new(typeof(SettingsLibraryHistoryRequest),
                typeof(LibraryHistoryDto)),
            // "Open DMS profiles folder": a picked .json is the one shared -ProfilePath value
            // (open = republish as bind_profiles.json; import = copy in). NOTE the
            // launcher args.json import was dropped for that least-privilege decision.
            ["settings.publishLibrary"] = new(typeof(LibraryPublishRequest),
                typeof(LibraryPublishResultDto)),
            ["settings.effective"] = new(null, typeof(EffectiveSettingsDto)),
            ["telemetry.get"] = new(null, typeof(TelemetryStatusDto)),
            ["telemetry.set"] = new(typeof(TelemetrySetRequest), typeof(TelemetryStatusDto)),
            ["terms.get"] = new(null, typeof(TermsDto)),
            ["terms.accept"] = new(typeof(TermsAcceptRequest), null),
            // The shared consent-gated web-telemetry channel:
            // handball's `/page`/`/error` exit points relay `track()` / window errors
            // through these, anonymous-first regardless of the legacy consent switch.
            // trackFromPage takes the EXACT wire shape (event name + optional step + 3-path) —
            // the original relay recipe forwarded it, so a future extra field still lands
            // via `properties` instead of being silently dropped. pageError carries legacy's
            // guarded error payload (message/type/url/line/column).
            ["telemetry.trackFromPage"] = new(typeof(TelemetryTrackFromPageRequest), null),
            ["telemetry.pageError"] = new(typeof(TelemetryPageErrorRequest), null),
            // Logs + support: the caller resolves the host (shell.host.info → "win"
            // or "linux") and the path branches the same way both hosts shape product logs under
            // `%ProgramData%\lornetec\logs` / `$LORNETEC_DATA_DIR/logs`; the
            // app-host facts the panel needs to run setDetailedLogging echo back. saveLogs is
            // the "Save pro logs to a zip" button: the all-logs archive = those logs + app window
            // snapshot + a 2nd engine snapshot (two consumers, each their own boundary —
            // the file's own stated design).
            ["support.status"] = new(null, typeof(SupportStatusDto)),
            ["support.setDetailedLogging"] = new(typeof(SupportSetDetailedLoggingRequest),
                typeof(SupportStatusDto)),
            ["support.saveLogs"] = new(typeof(SupportSaveLogsRequest), typeof(SupportLogsDto)),
            // ── DMS session + activation ─────────────────────────────────────────────────────
            // The authority is `set-mode?server=`, SHARED with unmodified `build.ps1 -Viewer`
            // (a live feed change must not force a rebuild/immutability break) — no launcher/IPC
            // switch, hence the two-step contract. signIn/signOut are static-argument launchers,
            // so post-open changes echo `{switchScheduled, server}` and surface names the
            // change in an "apply" toast (flags evaluate at process start, exe absent on the
            // branch).
            ["dms.status"] = new(null, typeof(DmsStatusDto)),
            ["dms.signIn"] = new(null, typeof(DmsStatusDto)),
            ["dms.signOut"] = new(null, typeof(DmsStatusDto)),
            ["dms.setServer"] = new(typeof(DmsSetServerRequest), typeof(DmsStatusDto)),
            ["update.status"] = new(null, typeof(UpdateStatusDto)),
            // Restart-apply: the
            // Download Now step on every host. WebView2 hosts strict-gate the empty rebuild on
            // `KeepsInstall + .aegis`; winappsdk additionally spawns `WinAgents\Win2Sign.exe
            // windows-restart /channel /build`; both call `App.ApplyUpdateAndRestart` which
            // stages out-of-band and then closes the window. On Linux (no host method) declared without
            // shifting IDs. Response `{ }` is an empty acknowledgement.
            ["update.restart"] = new(null, null),
            ["update.check"] = new(null, typeof(UpdateStatusDto)),
            // Slice 8.1 — trial / paid (Manual-Download) model: one read-only query for the surface's
            // wording, gating and trial/expiry surfaces.
            ["licence.status"] = new(null, typeof(LicenceStatusDto)),
            // Slice 8.3 — offline licence entry: the bridge parses the shared `.reg` (the one
            // Inno/Win2Sign writer) and the host verifies+persists through LicenceService — the
            // same write seam as startup enrolment (lifecycle.md §4.14 records the bridge
            // adjustment). Bad licence = {activated:false, reason}; the persisted keys are the
            // one encoding (no second scheme, X3).
            ["licence.activate"] = new(typeof(LicenceActivateRequest),
                typeof(LicenceActivateResponse)),
            // Slice 13.2 Part B (deactivate release W.14): a deliberate user act — deletes
            // the persisted HKCU keys (the ONE encoding's exit) — then re-announces so the
            // surface returns to demo/activate (protect-data reauthority freed for THIS install).
            ["licence.deactivate"] = new(null, typeof(LicenceStatusDto)),
            // The stage-1 surface's ONE outbound link: a vanity https URL
            // (`contact`/`website`) from the authored basket; anything else is rejected (never
            // a general browser). The app host fills the rebuild's Branding basket.
            ["shell.openExternal"] = new(typeof(ShellOpenExternalRequest), null),
            // Profile "Delete": removes one client
            // URL from the product-owned list; the surface reloads its list after.
            ["audienceLists.delete"] = new(typeof(AudienceListsDeleteRequest), null),
            // page=null (or any out-of-range) = the current page: whole rendered
            // text + the redaction word geometry. Marks ride the same bridge as the server-side
            // hit scanner: the surface keeps the text and asks candidate or
            // Find-visible mark boxes for the visible pages only.
            ["page.text"] = new(typeof(PageTextRequest), typeof(PageTextDto)),
            ["page.marks"] = new(typeof(PageMarksRequest), typeof(PageMarksDto)),
            // PDF page thumbnails (Bind surface: the viewer panel's Thumbnails tab). PNG bytes in
            // a data-URL; only the visible rendition's pages, memoised.
            ["page.thumbnails"] = new(typeof(PageThumbnailsRequest), typeof(PageThumbnailsDto)),
            ["redaction.patterns"] = new(null, typeof(IReadOnlyList<PatternDto>)),
            // Syndration parity: the app's default global pattern set for restore-
            // defaults. Bind.app IPC echoes its `DefaultPatterns`; takes a partial pointer snapshot.
            ["patterns.defaults"] = new(null, typeof(DefaultPatternsDto)),
            // Syndration parity: create/update the app's global numbering style
            // (`SaveStyle` has no app-side delete). Same `PatternsSaveRequest` snapshot (presentation-
            // only pointer fields); echo returns shipped `PackNumbering.Style.Id`.
            ["numberingStyles.save"] = new(typeof(NumberingStylesSaveRequest), typeof(NumberingStyleDto)),
            // App-side remove (archive) for a reference numbering style.
            ["numberingStyles.delete"] = new(typeof(NumberingStylesDeleteRequest), null),
            // App-side delete (scan/track only) — syndration row + Check-now. Takes a presentation
            // snapshot; returns `{deleted: true}` (caller refreshes `pattern.list`).
            ["patterns.delete"] = new(typeof(PatternsDeleteRequest), null),
            // App-side save (create/update) with pointer echo for focus restore. Unchanged key
            // → spreadsheet-style `removeBlankSubformIndent: "1"` rename to shipped Id.
            ["patterns.save"] = new(typeof(PatternsSaveRequest), typeof(PatternDto)),
            // The term list (shipped shape; it is to become a redactable-attribute queue).
            ["matterTerms.list"] = new(null, typeof(IReadOnlyList<MatterTermDto>)),
            // The People subform: the canonical keyed register (no derived
            // truncation) + live title→fields completion from the register.
            ["people.list"] = new(null, typeof(PeopleListDto)),
            // The shared-logic find: off-screen / whole-document / partially-rendered matches
            // the viewer has no text of (the one in-document find math, `Bind.FindEngine`);
            // split continuous hits stay viewer-only until the inactive layer is probed.
            ["redaction.find"] = new(typeof(FindRequestDto), typeof(RedactionFindResponse)),
            // One term search across one open document (`spot` intent) or every open
            // one (`all` intent); the host's scanner is the only match enumerator.
            // Picks are library transactions that reconcile.
            ["redaction.search"] = new(typeof(TermSearchRequestDto), typeof(TermSearchResultDto)),
            // The hit inventory over the host view (sparse — review-needed/review only)
            ["redaction.hits"] = new(typeof(HitsQueryDto), typeof(HitsPageDto)),
            ["redaction.groups"] = new(typeof(DecisionGroupsQueryDto),
                typeof(IReadOnlyList<DecisionGroupDto>)),
            ["redaction.trail"] = new(typeof(RedactionTrailRequest), typeof(MarkTrailDto)),
            // Undo ONE decision group — intent (ByOccurrence/ByFingerprint = baked),
            // not a path; invalidation is in-transaction
            ["redaction.undoDecision"] = new(typeof(RedactionUndoDecisionRequest),
                typeof(OperationResultDto)),
            // The saved marking sets (loaded once per matter; source/add/remove card)
            ["redaction.sets"] = new(null, typeof(IReadOnlyList<RedactionSetDto>)),
            ["redaction.audiences"] = new(null, typeof(AudienceListDto)),
            ["redaction.reasonCodes"] = new(null, typeof(IReadOnlyList<ReasonCodeDto>)),
            // The detail view's honesty panel (one authority, two consumers: here + what-we-did):
            // the document's active marks sorted by first position, with per-mark trail info and
            // group membership — click a row → its start. Mark object identity.
            ["document.marks"] = new(typeof(DocumentMarksRequest), typeof(DocumentMarksDto)),
            // Two-pass commit: preview now generates the FULL intermediate (minus
            // the coversheet) and returns the wait-then-open prompt; Generate only
            // resolves the prompt once it trusts the pdf. generatedSample is dead: preview IS
            // the generation pass.
            ["generate.preview"] = new(typeof(GeneratePreviewRequest), typeof(GeneratePreviewResponse)),
            // The output-file workflow (one shared math, consumed in-proc): the user is
            // marking a title (and now whole pages), then asks what generate would hit — the surface's dialog shows
            // the staleness question and the outputPolicy the user chooses from. Per-request
            // policy (Lornetec 2.0 default Auto), nothing persisted; the finalise entry-prompt answers
            // echo here too (an intentional break); Generate turns a confirmed
            // answer into the generateAllowed proof below.
            ["finalise.preview"] = new(typeof(FinalisePreviewRequest), typeof(FinalisePreviewDto)),
            // File shapes for both workflows: submitting `userOverride` answers Ask
            // (receipt-binding checked in the generator)
            ["finalise.commit"] = new(typeof(FinaliseCommitRequest), typeof(FinaliseCommitDto)),
            // RevisionDocument
            // start/discard previews; the committing bridges land with the UI's revision entry
            ["revision.startPreview"] = new(typeof(RevisionStartPreviewRequest),
                typeof(StartRevisionPreviewDto)),
            ["revision.discardPreview"] = new(typeof(RevisionDiscardPreviewRequest),
                typeof(DiscardPreviewDto)),
            // Export family: preview is intent-true (no artefact), run writes the
            // live marked doc at the chosen path via `surface.export`'s workflow.
            ["export.preview"] = new(typeof(ExportRequestDto), typeof(ExportPreviewDto)),
            ["export.run"] = new(typeof(ExportRequestDto), typeof(ExportRunResultDto)),
            // The neutral content/folder fallback: opens an absolute on-disk path
            // in the OS file explorer (file selected) / default app (inbox pull). Validation at
            // the bridge edge (absolute, resolved, exists) is load-bearing in its own right.
            ["content.open"] = new(typeof(ContentOpenRequest), null),
            // One manual retry of a failed background job — the library office
            // keeps one JobRetryResponse shape; the matter/redaction retries arrive as their
            // workflows land
            ["job.retry"] = new(typeof(JobRetryRequest), typeof(JobRetryResponse)),
            // The shared prepare retry — one "Retry prepare" button body for
            // review + Documents, optionally foregrounded into the matter's jobs sequence
            ["prepare.retry"] = new(typeof(PrepareRetryRequest), typeof(PrepareRetryResponse)),
            // The host snapshot the surface reads per
            // restore (idle/unload/visible handlers are host-side — the wrapper — so the
            // surface only calls this, the shipped surface only); WebView2 hosts answer with the shared shape
            ["host.info"] = new(null, typeof(HostInfoDto)),
            // Host-owned output save picker: `IFileSave.Show` via the platform `HostFilePicker`;
            // the bridge's `finalise.save` / `export.save` fallbacks route here through a single `picker.save`
            // call. Parent window = the actual bound window handle on every host (Windows HWND /
            // Linux GtkWindow / UWP CoreWindow).
            ["host.pickOutputLocation"] = new(typeof(HostPickOutputLocationRequest), typeof(OutputLocationDto)),
        };

    // window.toggleMaximize is live on Windows, Linux AND Android now (`toggleTabletMaximize` is the Android-host
    // method the bridge answers it with); window.requestClose
    // is live on Android and Linux now.
    // Genuinely stubbed on every host: the host-WebView surface-navigation guard (this is the native-chrome command equivalent).
    // window.closeReceived stays declared-but-unused (the WinForms commit-then-echo
    // path needs no round trip; Android/Linux centralize it).

    /// <summary>Command name → the command's params DTO (null = bare command) — the drift
    /// tests' map. The "open an external URL" command lives only in the host topbar chrome.</summary>
    public static IReadOnlyDictionary<string, Type?> Commands { get; } =
        new Dictionary<string, Type?>
        {
            ["window.close"] = typeof(WindowCloseCommand), // the one window-close path; applies restart coalesce
            ["window.closeReceived"] = null, // surface confirmed its async close commit → host closes
            ["window.minimize"] = null, // the title-bar Minimize button's namespaced player at the native host
            ["window.toggleMaximize"] = null, // the title-bar Maximize/Restore button (Windows maximise / Linux wm_maximized)
            // LIVE on Android/Linux: the native frame re-exposes the drawer-bound menu-rail item
            // (family-uniform app-level menu left of Library) — the bind bridge-guard is the
            // namespaced player on these hosts (empty body, rides the generic JSON-template).
            ["window.requestClose"] = null,
            ["job.cancel"] = typeof(JobCancelCommand), // the jobs sequence's Cancel button
            // RetryRequested — push only, namespaced player: the jobs
            // sequence's failed-row nudge, host raise the instant a job dies honestly
            // ("Retry prepare"); the native clients' redaction-retry callouts.
            // op.closeBatch: unload-race safety net. A native-frame namespaced player,
            // "the same ~2 lines in each host"; relays the document's backing workflow-close,
            // takes only a document bare portable token (never a path).
            ["op.closeBatch"] = null,
        };
}
