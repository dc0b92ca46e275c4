/*
 * Serves the "document.convertToPdf" query. It runs the MIP prologue on the handle, and on a block
 * it journals a failed Converted entry and returns an empty response carrying the block issue.
 * Otherwise it hands the request to the PDF runner with progress forwarded to the query context,
 * then appends any MIP warning. Exceptions are not caught here.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.WebFrame.Abstractions.Queries;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

internal sealed class MetadataConvertToPdfHandler(PdfConversionRunner runner, SessionActivityJournal journal, IMipPrologue mipPrologue)
    : QueryHandler<ConvertToPdfRequest, ConvertToPdfResponse>("document.convertToPdf")
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    public override async Task<ConvertToPdfResponse> HandleAsync(ConvertToPdfRequest request, QueryContext context)
    {
        Log.Info($"Converting to PDF: handle={request.Handle}");
        context.Progress(0, 1, "Converting...");

        // Unlike the clean handler, the prologue is given only the handle and no path.
        MipPrologue mip = await mipPrologue.RunAsync(request.Handle).ConfigureAwait(false);
        if (mip.Blocked is { } mipBlockedDto)
        {
            context.Progress(1, 1, "Conversion failed");
            journal.Append(new ActivityRecordDto
            {
                Kind = EActivityKind.Converted,
                Handles = [request.Handle.ToString()],
                Status = EActivityStatus.Failed,
                Reason = mipBlockedDto.Message,
            });
            return new ConvertToPdfResponse
            {
                Handle = ArtefactHandle.None,
                OutputPath = string.Empty,
                Issues = [mipBlockedDto],
            };
        }

        Progress<EngineProgress> progress = new(p => context.Progress(p.Current, p.Total, p.Message));
        // In this handler, the journal is written only on the blocked path.
        ConvertToPdfResponse response = await runner.RunToTempFileAsync(request, progress).ConfigureAwait(false);

        if (mip.Warning is { } mipWarningDto)
        {
            // The warning is appended to the runner's own Issues collection, so that collection
            // must accept additions.
            response.Issues.Add(mipWarningDto);
        }

        context.Progress(1, 1, "Conversion complete");
        return response;
    }
}
