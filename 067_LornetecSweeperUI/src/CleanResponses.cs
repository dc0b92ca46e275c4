using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Types.Extensions;
using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI;

/// <summary>
/// Report builders shared by the clean paths.
/// </summary>
internal static class CleanResponses
{
	/// <summary>
	/// A cleaning report with no entries and one engine-error issue for <paramref name="path"/>,
	/// carrying the exception's message.
	/// </summary>
	public static CleaningReportDto EngineErrorReport(string path, Exception ex) =>
		RefusedReports.Cleaning(IssueDto.From(new[] { path }, EIssueKind.EngineError, ex.Message));
}
