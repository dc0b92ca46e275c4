/*
 * Serves the "files.select" query. It picks the DMS picker for the requested source, stages each
 * returned file's base64 content into the artefact registry, and journals one Imported entry per
 * file. A failure, including an unknown source or bad base64, is logged and yields an empty list.
 * Telemetry records the source and file count on either path, and the synchronous result is
 * wrapped in a completed task.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Lornetec.Sweeper.UI.Shell.Telemetry;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Types;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WebFrame.Abstractions.Queries;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

internal sealed class MetadataFileSelectHandler(IDmsFileSelector dms, ArtefactRegistry artefactRegistry, IShellTelemetrySink telemetry, SessionActivityJournal journal)
    : QueryHandler<SelectFilesRequest, SelectFilesResponse>("files.select")
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    public override Task<SelectFilesResponse> HandleAsync(SelectFilesRequest request)
    {
        Log.Info($"Selecting files from source: {request.Source}");

        SelectFilesResponse response;
        try
        {
            // An unrecognised source throws here, and the catch below turns that into an empty
            // list.
            FileDataDto[] files = request.Source switch
            {
                EFilesSource.Imanage => dms.SelectImanageFiles(),
                EFilesSource.NetDocuments => dms.SelectNetDocsFiles(),
                EFilesSource.Sharepoint => dms.SelectSharePointFiles(),
                EFilesSource.Quaritra => dms.SelectQuaritraFiles(),
                var x => throw new ArgumentOutOfRangeException(nameof(request), x, "Unexpected file source"),
            };

            // ToList forces staging inside the try. If staging fails midway, the response is
            // empty, but files staged before the failure stay registered and journaled.
            response = new SelectFilesResponse
            {
                Files = files.Select(Stage).ToList(),
            };
        }
        catch (Exception ex)
        {
            Log.Error($"File selection failed for source {request.Source}", ex);
            response = new SelectFilesResponse { Files = [] };
        }

        // A null Files list counts as zero.
        ShellTelemetryBuilder.TrackFilesSelected(telemetry, request.Source.ToString(), response.Files?.Count ?? 0);
        return Task.FromResult(response);
    }

    private StagedFileDto Stage(FileDataDto file)
    {
        // Only the last path segment is kept, for example "C:\a\Memo.docx" becomes "Memo.docx".
        FileName fileName = FileName.Parse(Path.GetFileName(file.Path));
        ArtefactHandle handle = artefactRegistry.StageBytes(fileName, Convert.FromBase64String(file.Content), file.Origin);
        // The journal takes its origin from the registry's lineage, while the response echoes the
        // origin sent by the picker.
        ArtefactLineage lineage = artefactRegistry.GetLineage(handle);

        journal.Append(new ActivityRecordDto
        {
            Kind = EActivityKind.Imported,
            Handles = [handle.ToString()],
            FileName = fileName.ToString(),
            Origin = lineage.Origin,
        });

        return new StagedFileDto
        {
            Path = file.Path,
            Handle = handle,
            Origin = file.Origin,
        };
    }
}
