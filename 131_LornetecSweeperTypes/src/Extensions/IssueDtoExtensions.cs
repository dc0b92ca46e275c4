/*
 * Classifies issue DTOs by kind and by how deep their Path is. An empty or single-entry Path marks
 * a root issue, and root status limits which kinds count as request failures.
 */
using System.Collections.Generic;

using Lornetec.Metadata.WebHost;

using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.Types.Extensions;

public static class IssueDtoExtensions
{
    private static readonly HashSet<EIssueKind> RequestFailureKinds =
    [
        EIssueKind.RequestPageTooBig,
        EIssueKind.PageActionTimeout,
        EIssueKind.ContentExtractionUnprocessable,
        EIssueKind.RequestFailedWithDownloadError,
        EIssueKind.RequestFailedWithAccessDenied,
        EIssueKind.RequestRenderingFailedResponse,
        EIssueKind.RequestRenderingNoResponse
    ];

    public static bool IsRootIssue(this IssueDto issue)
    {
        return issue.Path.Count <= 1;
    }

    public static bool IsRequestFailure(this IssueDto issue)
    {
        // RenderingTimedOut counts at any depth, so with a three-entry Path it still matches,
        // while RequestPageTooBig there does not.
        return issue.Issue == EIssueKind.RenderingTimedOut ||
               (issue.IsRootIssue() &&
                RequestFailureKinds.Contains(issue.Issue));
    }
}
