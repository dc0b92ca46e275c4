/*
 * Loads a locally synced file by copying it to a temporary file on a thread-pool task and wrapping
 * the copy's path as a LocalFile. A refresh reloads only when the source file still exists and its
 * last write time is later than the loaded file's DateModified; otherwise it yields null.
 */
using Lornetec.Dms.InputFile;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.SharePoint.Adapters;

/// <summary>
/// Manages the loading of <see cref="SharePointLocalFileDescriptor"/>.
/// </summary>
public class SharePointLocalInputFileLoader
	: IInputFileLoader<SharePointLocalFileDescriptor>
{
	/// <inheritdoc />
	public Task<LocalFile> LoadAsync(SharePointLocalFileDescriptor inputFile, CancellationToken cancellationToken)
	{
		// The token can only keep the copy from starting, because LoadFromUrl never checks it once
		// it runs.
		return Task.Run(()
			=> LoadFromUrl(inputFile), cancellationToken);
	}

	/// <inheritdoc />
	public Task<LocalFile?> TryRefreshAsync(
		SharePointLocalFileDescriptor inputFile,
		LocalFile currentLocalFile,
		CancellationToken cancellationToken)
	{
		return Task.Run(() =>
		{
			var fileInfo = new FileInfo(inputFile.ResourcePath);

			// Refresh only if the file exists and has been modified since it was loaded.
			if (fileInfo.Exists
			    && (currentLocalFile.DateModified < fileInfo.LastWriteTime))
			{
				return LoadFromUrl(inputFile);
			}

			return null;
		}, cancellationToken);
	}

	private static LocalFile LoadFromUrl(SharePointLocalFileDescriptor inputFile)
	{
		var copyOfExistingFile = TempFileFactory.Default.AsCopyOfExistingFile(
			(FilePath)inputFile.ResourcePath,
			inputFile.DisplayFileName);
		return new LocalFile(copyOfExistingFile.FilePath);
	}
}
