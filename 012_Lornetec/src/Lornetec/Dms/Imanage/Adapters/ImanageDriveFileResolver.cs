using System.Net.Http;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.InputFile;
using log4net;

namespace Lornetec.Dms.Imanage.Adapters
{
	/// <summary>
	/// Resolver for iManage DRIVE virtual file descriptors.
	/// It handles no identifiers and resolves nothing.
	/// </summary>
	public class ImanageDriveFileResolver : IInputResourceIdentifierResolver
	{
		/// <inheritdoc />
		public FileSource Source => FileSource.Imanage;

		/// <inheritdoc />
		public bool CanHandle(string resourceIdentifier)
		{
			// This always returns false, so this resolver never claims an identifier.
			return false;
		}

		/// <inheritdoc />
		public IInputFile? Resolve(string resourceIdentifier)
		{
			// Any identifier, including null or empty, yields null.
			return null;
		}
	}
}
