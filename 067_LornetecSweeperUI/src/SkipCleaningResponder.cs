using Autofac.Features.OwnedInstances;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Types.Extensions;
using Lornetec.Sweeper.Types.Transport;
using log4net;

namespace Lornetec.Sweeper.UI;

/// <summary>
/// Builds the CLEAN response for the skip-cleaning profile: the content goes back unchanged with an
/// empty cleaning report, and only the send-gate flags come from a scan of that content.
/// </summary>
internal static class SkipCleaningResponder
{
	private static readonly ILog logger = LogManager.GetLogger(typeof(SkipCleaningResponder));

	public static async Task<MetadataCleanResponse> BuildResponse(
		Func<Owned<ISweeperEngine>> engineFactory,
		ServiceCleanRequest request,
		byte[] bytes,
		string? originToken)
	{
		bool hasTrackedChanges = false, hasComments = false;
		try
		{
			var report = await BackgroundScan.Run(
				engineFactory,
				request.Path,
				() => new MemoryStream(bytes),
				request.Passwords);
			(hasTrackedChanges, hasComments) = report.SendGateFlags();
		}
		catch (Exception ex)
		{
			// The content is returned unchanged either way; a failed scan only leaves the flags unset.
			logger.Warn($"[IPC-Svc] Send-gate scan failed for skipped {request.Path}", ex);
		}

		return new MetadataCleanResponse
		{
			Content = Convert.ToBase64String(bytes),
			Report = RefusedReports.Cleaning(),
			HasTrackedChanges = hasTrackedChanges,
			HasComments = hasComments,
			OriginToken = originToken,
		};
	}
}
