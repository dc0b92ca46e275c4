/*
 * Answers the "activity.list" query by returning whatever the shared journal's Snapshot method
 * produces, wrapped in an already completed task.
 */
using System.Threading.Tasks;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.WebFrame.Abstractions.Queries;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

// Returns a snapshot of the in-memory activity journal kept over this run.
internal sealed class MetadataActivityListHandler
    : QueryHandler<ActivityListRequestDto, ActivityListResponseDto>
{
    private readonly SessionActivityJournal _journal;

    /// <summary>
    /// The base constructor receives the query name this handler answers.
    /// </summary>
    public MetadataActivityListHandler(SessionActivityJournal journal)
        : base("activity.list")
    {
        _journal = journal;
    }

    public override Task<ActivityListResponseDto> HandleAsync(
        ActivityListRequestDto request)
    {
        // The request's contents are not read, so every call gets the same journal state.
        return Task.FromResult(_journal.Snapshot());
    }
}
