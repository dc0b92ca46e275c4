using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms;
using Lornetec.Dms.Quaritra;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Types.Transport;
using log4net;
using ShellFilePath = Lornetec.Utilities.NetStandard.Files.FilePath;
using TempFile = Lornetec.Utilities.NetStandard.Files.TempFile;

namespace Lornetec.Sweeper.UI.Shell.Dms;

/// <summary>
/// Fetches one Renvobex 365 document's raw bytes and deletes the local copy afterwards.
/// </summary>
internal static class QuaritraDownload
{
	private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod()!.DeclaringType);

	/// <summary>
	/// Returns the bytes in memory under a path-safe export name, tagged as coming from Renvobex 365.
	/// </summary>
	public static async Task<QuaritraDownloadedFile> FetchAsync(
		IInputFileLoader<QuaritraFileDescriptor> loader,
		QuaritraFileDescriptor descriptor,
		CancellationToken ct)
	{
		var file = await loader.LoadAsync(descriptor, ct).ConfigureAwait(false);
		// The temp copy is deleted in finally, so it goes whether the read succeeds, fails or is
		// cancelled; a failed load leaves no file to delete.
		try
		{
			var bytes = await System.IO.File.ReadAllBytesAsync((string)file.FilePath, ct).ConfigureAwait(false);
			return new QuaritraDownloadedFile(
				DmsExportName.ToSafePath(descriptor.OriginalFileName),
				bytes,
				new DmsFileOriginDto { Dms = EFilesSource.Quaritra });
		}
		finally
		{
			DeleteTempFile(file.FilePath);
		}
	}

	private static void DeleteTempFile(ShellFilePath path)
	{
		// Only IO and access failures are swallowed, so a cleanup problem never hides the bytes
		// already read or the read's own exception.
		try
		{
			TempFile.From(path).Delete(true);
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
		{
			Log.Warn($"Could not delete Renvobex 365 temp file '{path}': {exception.Message}");
		}
	}
}
