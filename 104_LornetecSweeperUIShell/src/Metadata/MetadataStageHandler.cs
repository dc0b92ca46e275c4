using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WebFrame.Abstractions.Queries;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

/// <summary>
/// Stages a document into the shell's artefact registry and returns the opaque handle. The bytes
/// come over the transport as base64; the registry stores them. Every other command takes the
/// handle, never the bytes.
/// </summary>
internal sealed class MetadataStageHandler : QueryHandler<StageRequest, StageResponse>
{
    private readonly ArtefactRegistry _artefactRegistry;
    private readonly SessionActivityJournal _journal;

    public MetadataStageHandler(ArtefactRegistry artefactRegistry, SessionActivityJournal journal)
        : base("document.stage")
    {
        _artefactRegistry = artefactRegistry;
        _journal = journal;
    }

    public override Task<StageResponse> HandleAsync(StageRequest request)
    {
        // A malformed path or non-base64 content throws here, before anything is staged or
        // journalled.
        var name = FileName.Parse(request.Path);
        var bytes = Convert.FromBase64String(request.Content);

        // The bytes alone go in; the handle returned is what every later command must present.
        var handle = _artefactRegistry.StageBytes(name, bytes, null, false);
        _journal.Append(new ActivityRecordDto
        {
            Kind = EActivityKind.Imported,
            Handles = [handle.ToString()],
            FileName = name.ToString()
        });
        // Only the path and handle are logged, never the content.
        Log.Info($"document.stage: staged {request.Path} as {handle}");
        return Task.FromResult(new StageResponse { Handle = handle });
    }

    private static readonly log4net.ILog Log =
        log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
}
