/*
 * Retries a preparation that ended. A failure at the download stage lists the source file again
 * and refetches it; a failure at any other stage prepares the version anew. ListFile asks the
 * intake source for the document's file so that Fetch can download it.
 */
namespace Lornetec.Bind.Engine.Jobs;

using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using System.Text.Json;
using System.Text.Json.Nodes;

partial class IntakePreparation {
    public PrepareRetryResponse Retry(IMatterSession session, OperationEngine matter, PrepareRetryRequest r) {
        // Anything not in the Ended state has nothing to retry and gets an empty response.
        if (engine.Prepared.Of(r.DocumentId, r.SourceVersion) is not { State: PreparationState.Ended } ended)
            return new PrepareRetryResponse();
        var doc = MatterJson.Doc(matter.Snapshot, r.DocumentId);
        // Refused when the ended state was not retryable, or when the snapshot lacks the document
        // or the requested version; past this check doc is non-null.
        if (!ended.Retryable.GetValueOrDefault()
            || (doc != null
                ? MatterJson.Objects(doc, "versions").FirstOrDefault(x => MatterJson.Int(x, "version") == r.SourceVersion)
                : null) is not { } v)
        {
            return new PrepareRetryResponse {
                Refused = [new RefusalDto { ReasonKey = "notRetryable" }],
            };
        }
        switch (ended.Stage) {
        case DocumentPreparationStage.Downloading:
            try { Fetch(session, [(r.DocumentId, ListFile(matter, doc!, v))]); }
            catch (BindQueryException e) {
                log.Warn($"listing {r.DocumentId}'s file again failed\n{FailureCause.Of(e)}");
                Report(session, r.DocumentId, 1,
                    PreparationState.Ended, DocumentPreparationStage.Downloading, PrepareFailureReason.Download,
                    retryable: true);
            }
            break;
        default: UnlockChanged(Pending.Of(session, r.DocumentId, doc!, v)); break;
        }
        return new PrepareRetryResponse();
    }

    IntakeFile ListFile(OperationEngine matter, JsonObject doc, JsonObject version) {
        // A title "Brief" with format "pdf" gives "Brief.pdf", and the file type is derived from
        // that name.
        var name = MatterJson.Str(doc, "title") + "." + MatterJson.Str(version, "format");
        var source = JsonSerializer.Deserialize<SourceRef>(doc["source"], BindJson.Options);
        var request = new NewSourceFilesDto {
            Files = [new SourceFileDto { Name = name, Ref = source, Type = SourceFiles.TypeOf(name), Bytes = 0 }],
        };
        var intake = engine.Options.Intake ?? throw new BindQueryException("notImplemented", null);
        // The listing is scoped to the ids of the matter's library entries, and only its first
        // file is used.
        var files = intake.List(request, [.. MatterJson.Objects(matter.Snapshot, "library").Select(l => MatterJson.Str(l, "id"))]).Files;
        if (files != null && files.Count >= 1) return files[0];
        throw new BindQueryException("sourceUnreachable", null);
    }
}
