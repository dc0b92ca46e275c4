using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI.Mip;

/// <summary>
/// The root-issue test MipBytesOutcome needs (131's IssueDtoExtensions is out of its build).
/// </summary>
internal static class IssueDtoRootExtensions
{
    /// <summary>A path of zero or one entry names the document itself, not a part inside it.</summary>
    public static bool IsRootIssue(this IssueDto issue) => issue.Path.Count <= 1;
}
