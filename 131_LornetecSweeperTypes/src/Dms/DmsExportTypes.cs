/*
 * Models the results of exporting documents to document management systems: a per-run summary, the
 * items being sent, and one outcome record per target. Each DmsExportItem holds an index into a
 * shared ExportOutcomeCollector, and concurrent workers report submission and completion for that
 * index under one lock. The first completion for an index wins. When the run stops, Finalize fills
 * in every unreported target from the run summary or thrown error and returns copies of all
 * records. The no-op exporter answers every method with a provider-unavailable failure.
 */
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Types.Dms
{
    /// <summary>
    /// Summary of a DMS export. <see cref="Error"/>, when set, is an operator-readable explanation.
    /// </summary>
    public record DmsExportSummary(bool Success, bool Cancelled = false, string Error = null)
    {
        public static DmsExportSummary Failure(string error)
            => new(false, false, error);

        /// <summary>
        /// For example, ProviderUnavailable("SharePoint") yields Success false, Cancelled false and
        /// Error "SharePoint integration is not available."
        /// </summary>
        public static DmsExportSummary ProviderUnavailable(string provider)
            => Failure($"{provider} integration is not available.");
    }

    /// <summary>
    /// One exported document: the <see cref="ExportTarget"/> plus the documents it originated from.
    /// </summary>
    public record DmsExportItem(ExportTarget Target, DmsFileOriginDto Origin)
    {
        /// <summary>
        /// Collector the item reports its outcome to; null when outcomes aren't tracked.
        /// </summary>
        public ExportOutcomeCollector Outcomes { get; init; }

        /// <summary>
        /// Position of this item's entry in the collector's arrays; it must lie within the number
        /// of handle lists the collector was built from, since Complete indexes the arrays
        /// directly.
        /// </summary>
        public int OutcomeIndex { get; init; }

        /// <summary>
        /// Marks the entry submitted but not completed, so Finalize later turns it Unknown if no
        /// completion follows; with Outcomes null, every Report method does nothing.
        /// </summary>
        public void ReportSubmitted() => Outcomes?.Submitted(OutcomeIndex);

        /// <summary>
        /// Only a saved item records caller-supplied file name, document id and version; the other
        /// Report methods use the target's export name as the file name.
        /// </summary>
        public void ReportSaved(
            string fileName = null, string documentId = null, string versionNumber = null) =>
            Outcomes?.Complete(OutcomeIndex, EExportOutcomeStatus.Saved, fileName, documentId, versionNumber);

        public void ReportFailed(string reason) =>
            Outcomes?.Complete(OutcomeIndex, EExportOutcomeStatus.Failed, Target.ExportName.ToString(), null, null,
                reason);

        public void ReportSkipped(string reason) =>
            Outcomes?.Complete(OutcomeIndex, EExportOutcomeStatus.Skipped, Target.ExportName.ToString(), null, null,
                reason);

        public void ReportCancelled(string reason = null) =>
            Outcomes?.Complete(OutcomeIndex, EExportOutcomeStatus.Cancelled, Target.ExportName.ToString(), null, null,
                reason);

        public void ReportNotAttempted(string reason) =>
            Outcomes?.Complete(OutcomeIndex, EExportOutcomeStatus.NotAttempted, Target.ExportName.ToString(), null,
                null, reason);

        public void ReportUnknown(string reason) =>
            Outcomes?.Complete(OutcomeIndex, EExportOutcomeStatus.Unknown, Target.ExportName.ToString(), null, null,
                reason);
    }

    /// <summary>
    /// Builds the per-target outcome DTOs.
    /// </summary>
    public static class ExportOutcomes
    {
        /// <summary>
        /// Wraps the handle's string form in a one-element list.
        /// </summary>
        public static ExportItemOutcomeDto ForHandle(ArtefactHandle handle, EExportOutcomeStatus status,
            string fileName = null, string documentId = null, string versionNumber = null, string reason = null,
            List<ExportItemWarningDto> warnings = null) =>
            ForHandles([handle.ToString()], status, fileName, documentId, versionNumber, reason, warnings);

        /// <summary>
        /// The default status Unknown is what every collector entry starts with until a worker or
        /// Finalize sets it.
        /// </summary>
        public static ExportItemOutcomeDto ForHandles(IEnumerable<string> handles,
            EExportOutcomeStatus status = EExportOutcomeStatus.Unknown, string fileName = null,
            string documentId = null, string versionNumber = null, string reason = null,
            List<ExportItemWarningDto> warnings = null) =>
            new()
            {
                Handles = handles.ToList(), Status = status, FileName = fileName, DocumentId = documentId,
                VersionNumber = versionNumber, Reason = reason, Warnings = warnings
            };
    }

    /// <summary>
    /// Collects per-target outcomes across the export's concurrent workers: each worker reports
    /// <see cref="Submitted"/> and <see cref="Complete"/>; <see cref="Finalize"/> pins every target
    /// that was not completed.
    /// </summary>
    public sealed class ExportOutcomeCollector
    {
        /// <summary>
        /// Guards all three arrays, so each read or write of an entry happens under this lock.
        /// </summary>
        private readonly object gate = new();
        private readonly ExportItemOutcomeDto[] outcomes;
        private readonly bool[] completed;
        private readonly bool[] submitted;

        /// <summary>
        /// Builds one outcome entry per handle list, so handles[i] belongs to OutcomeIndex i; an
        /// empty list gives a collector whose Finalize returns an empty list.
        /// </summary>
        public ExportOutcomeCollector(IReadOnlyList<IReadOnlyList<string>> handles)
        {
            outcomes = handles.Select(h => ExportOutcomes.ForHandles(h)).ToArray();
            completed = new bool[outcomes.Length];
            submitted = new bool[outcomes.Length];
        }

        public void Submitted(int index)
        {
            lock (gate) submitted[index] = true;
        }

        public void Complete(int index, EExportOutcomeStatus status, string fileName = null,
            string documentId = null, string versionNumber = null, string reason = null)
        {
            lock (gate)
            {
                // First completion wins; later reports for the same index are ignored, including
                // any after Finalize, which marks every entry completed.
                if (completed[index]) return;
                outcomes[index].Status = status;
                outcomes[index].FileName = fileName;
                outcomes[index].DocumentId = documentId;
                outcomes[index].VersionNumber = versionNumber;
                outcomes[index].Reason = reason;
                completed[index] = true;
            }
        }

        /// <summary>
        /// Called once when the pipeline stops: anything a worker never reported becomes Unknown
        /// (submitted, fate lost), Failed (the batch aborted on that error), Cancelled (operator stopped),
        /// or NotAttempted.
        /// </summary>
        public List<ExportItemOutcomeDto> Finalize(DmsExportSummary summary = null, string thrownError = null)
        {
            lock (gate)
            {
                // Both flags are taken before the loop, so entries finalized inside it don't
                // change the cancelled test.
                var anyCompleted = completed.Any(completed => completed);
                var anySubmitted = submitted.Any(submitted => submitted);

                for (var i = 0; i < outcomes.Length; i++)
                {
                    if (completed[i]) continue;

                    if (submitted[i])
                    {
                        // Submitted but never completed: the reason comes from the thrown error
                        // first, then the summary's error, then the fixed message.
                        outcomes[i].Status = EExportOutcomeStatus.Unknown;
                        outcomes[i].Reason = thrownError ?? summary?.Error ??
                                             "The destination did not confirm completion.";
                    }
                    else if (summary is { Success: false, Cancelled: false } && !string.IsNullOrEmpty(summary.Error))
                    {
                        // Only a failed, non-cancelled summary with a non-empty error marks
                        // unsubmitted targets Failed, each carrying that error.
                        outcomes[i].Status = EExportOutcomeStatus.Failed;
                        outcomes[i].Reason = summary.Error;
                    }
                    else if (summary is { Cancelled: true } && !anyCompleted && !anySubmitted)
                    {
                        // Cancelled only when nothing at all was submitted or completed, and
                        // Reason stays as built (null); e.g. a cancelled run with one target
                        // already saved sends the unstarted rest to NotAttempted.
                        outcomes[i].Status = EExportOutcomeStatus.Cancelled;
                    }
                    else
                    {
                        // Also reached with no summary, a successful summary, or a failed summary
                        // whose error is empty.
                        outcomes[i].Status = EExportOutcomeStatus.NotAttempted;
                        outcomes[i].Reason = thrownError ?? "Not attempted.";
                    }

                    // Marking the entry completed stops later Complete calls from overwriting it,
                    // and a second Finalize skips it.
                    completed[i] = true;
                }

                // The returned records and their handle and warning lists are new instances, so
                // later changes to them don't reach the collector's entries.
                return outcomes.Select(d => d with
                {
                    Handles = [.. d.Handles],
                    Warnings = d.Warnings?.Select(w => w with { }).ToList()
                }).ToList();
            }
        }
    }

    /// <summary>Exporter placeholder for integrations that aren't installed.</summary>
    public sealed class NoOpDmsExporter : IDmsExporter
    {
        /// <summary>
        /// Reports nothing per item, so a collector finalized with this summary marks every
        /// unsubmitted target Failed with the unavailable message.
        /// </summary>
        public DmsExportSummary ExportToSharePointPerFile(IReadOnlyList<DmsExportItem> files) =>
            DmsExportSummary.ProviderUnavailable("SharePoint");

        public DmsExportSummary ExportToSharePointBulk(IReadOnlyList<DmsExportItem> files,
            Action<int, int>? onProgress = null) =>
            DmsExportSummary.ProviderUnavailable("SharePoint");

        public DmsExportSummary ExportToImanageAsNewVersions(IReadOnlyList<DmsExportItem> files) =>
            DmsExportSummary.ProviderUnavailable("iManage");

        public DmsExportSummary ExportToImanageDifferentFolders(IReadOnlyList<DmsExportItem> files) =>
            DmsExportSummary.ProviderUnavailable("iManage");

        public DmsExportSummary ExportToImanageBulk(IReadOnlyList<DmsExportItem> files,
            Action<int, int>? onProgress = null) =>
            DmsExportSummary.ProviderUnavailable("iManage");

        public DmsExportSummary ExportToNetDocuments(IReadOnlyList<DmsExportItem> files) =>
            DmsExportSummary.ProviderUnavailable("NetDocuments");

        public DmsExportSummary ExportToNetDocumentsBulk(IReadOnlyList<DmsExportItem> files,
            Action<int, int>? onProgress = null) =>
            DmsExportSummary.ProviderUnavailable("NetDocuments");

        /// <summary>
        /// Its Error reads "Renvobex 365 integration is not available."
        /// </summary>
        public DmsExportSummary ExportToQuaritraPerFile(IReadOnlyList<DmsExportItem> files) =>
            DmsExportSummary.ProviderUnavailable("Renvobex 365");
    }
}
