using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

/// <summary>
/// Tells a failure of the whole request from an issue inside the document. (Lornetec.Sweeper.Types'
/// own IssueDtoExtensions names issue kinds the metadata transport does not have and is out of its
/// build; this reads the transport's kinds.)
/// </summary>
internal static class IssueDtoRequestFailure
{
    /// <summary>
    /// A root issue (a path of at most the file itself) of kind EngineError: what the handlers
    /// report when a request fails as a whole, and what the engine reports when it could not
    /// process the file.
    /// </summary>
    public static bool IsRequestFailure(this IssueDto issue) =>
        issue.Issue == EIssueKind.EngineError && (issue.Path == null || issue.Path.Count <= 1);
}
