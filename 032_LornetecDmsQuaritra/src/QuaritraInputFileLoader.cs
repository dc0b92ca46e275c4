using System.Threading;
using System.Threading.Tasks;

using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Quaritra
{
	/// <summary>
	/// Renvobex 365 implementation of <see cref="IInputFileLoader{TInputFileDescriptor}"/>.
	/// </summary>
	public sealed class QuaritraInputFileLoader : IInputFileLoader<QuaritraFileDescriptor>
	{
		private readonly IQuaritraDownloadStrategy m_downloadStrategy;

		public QuaritraInputFileLoader(IQuaritraDownloadStrategy downloadStrategy)
		{
			m_downloadStrategy = downloadStrategy;
		}

		/// <summary>
		/// Downloads the file corresponding to the given descriptor.
		/// </summary>
		/// <param name="inputFile">A descriptor for the file in question (as obtained by InputResourceIdentifierResolver)</param>
		/// <returns>The contents and metadata of the file downloaded, if a file downloaded successfully</returns>
		public async Task<LocalFile> LoadAsync(QuaritraFileDescriptor inputFile, CancellationToken cancellationToken)
		{
			// The temp file is named after the original file so the local copy keeps its name and
			// extension.
			var tempFile = TempFileFactory.Default.FromFileName(inputFile.OriginalFileName);
			try
			{
				await m_downloadStrategy
					.DownloadAsync( inputFile, tempFile.FilePath, cancellationToken )
					.ConfigureAwait(false);
				return new LocalFile( tempFile.FilePath );
			}
			catch
			{
				// A failed or cancelled download deletes the partial temp file before the
				// exception propagates.
				tempFile.Delete(true);
				throw;
			}
		}

		public Task<LocalFile> TryRefreshAsync(QuaritraFileDescriptor inputFile, LocalFile currentLocalFile, CancellationToken cancellationToken)
		{
			// Refreshing is not supported; a null result means no newer local file is available.
			return Task.FromResult<LocalFile>( null );
		}
	}
}
