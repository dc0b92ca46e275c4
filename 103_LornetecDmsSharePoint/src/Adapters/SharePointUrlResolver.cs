using Lornetec.Dms.InputFile;
using Lornetec.Ioc;

namespace Lornetec.Dms.SharePoint.Adapters;

/// <summary>
/// Resolves SharePoint URLs to input files.
/// </summary>
public class SharePointUrlResolver : IInputResourceIdentifierResolver
{
	private readonly ISharePointService _sharePointService;

	/// <inheritdoc />
	public SharePointUrlResolver(ISharePointService sharePointService)
	{
		_sharePointService = sharePointService;
	}

	/// <inheritdoc />
	public FileSource Source => FileSource.SharePoint;

	/// <inheritdoc />
	public bool CanHandle(string resourceIdentifier)
	{
		// Never throws for bad input; any string that cannot be parsed as a URI just returns
		// false.
		try
		{
			// Try to parse the URL.
			var uri = new Uri(resourceIdentifier);

			// Must be HTTP/HTTPS.
			if (!string.IsNullOrEmpty(uri.Scheme) && uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp)
			{
				// A URI with another scheme, such as file or ftp, is refused even if its host
				// looks right.
				return false;
			}

			// Must be from a SharePoint domain.
			if (string.IsNullOrEmpty(uri.Host) || !uri.Host.EndsWith(".sharepoint.com", StringComparison.Ordinal))
			{
				// The host must end with the suffix using ordinal, case-sensitive matching, so a
				// bare "sharepoint.com" host or an uppercase host is refused.
				return false;
			}

			return true;
		}
		catch (UriFormatException)
		{
			// Not a valid URL.
			return false;
		}
	}

	/// <inheritdoc />
	public IInputFile Resolve(string resourceIdentifier)
	{
		// Synchronously resolve the URL as this is a blocking operation.
		var inputFile = Task.Run(() => _sharePointService.ResolveSharepointUrl(resourceIdentifier))
			.ConfigureAwait(false)
			.GetAwaiter()
			.GetResult();

		// A null from the service becomes an exception because this contract returns a file, never
		// null.
		return inputFile ?? throw new InvalidOperationException("Could not resolve SharePoint URL");
	}
}
