using System;
using System.Text.RegularExpressions;

using Lornetec.Culture;
using Lornetec.Dms.InputFile;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Quaritra
{
	/// <summary>
	/// Renvobex 365 implementation of <see cref="IInputResourceIdentifierResolver"/>.
	///
	/// Turns an <c>quaritra:</c> identifier back into an <see cref="QuaritraFileDescriptor"/>.
	/// </summary>
	public sealed partial class QuaritraInputResourceIdentifierResolver : IInputResourceIdentifierResolver
	{
		private static readonly ILog Log =
			LogManager.GetLogger(typeof( QuaritraInputResourceIdentifierResolver ));
		
		/// <summary>
		/// Matches the path of a drive item version's content route.
		/// </summary>
		private static readonly Regex s_inBandVersionPath = new Regex(
			@"/_api/v2\.0/drives/[^/]+/items/[^/]+/versions/[^/]+/streamContent$",
			RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		
		private readonly Func<string> m_tenantsJson;
		private readonly bool m_lookUpMissingDownloadUrls;

		/// <param name="tenantsJson">
		/// Supplies the tenant list as JSON.
		/// </param>
		/// <param name="lookUpMissingDownloadUrls">
		/// Whether to mark a link without a download URL for version lookup.
		/// </param>
		public QuaritraInputResourceIdentifierResolver(
			Func<string> tenantsJson, bool lookUpMissingDownloadUrls = false)
		{
			m_tenantsJson = tenantsJson;
			m_lookUpMissingDownloadUrls = lookUpMissingDownloadUrls;
		}

		public FileSource Source => FileSource.Quaritra;

		public bool CanHandle(string resourceIdentifier)
		{
			return QuaritraIdentifier.HasPrefix( resourceIdentifier );
		}

		public Lornetec.Dms.InputFile.IInputFile Resolve(string resourceIdentifier)
		{
			return ResolveDescriptor( resourceIdentifier );
		}

		public QuaritraFileDescriptor ResolveDescriptor(string resourceIdentifier)
		{
			try
			{
				var identifier = QuaritraIdentifier.ParseLink( resourceIdentifier );

				// Resolved before the download URL check, so an untrusted tenant fails the link
				// even when no download URL is present.
				var tenantUrl = ResolveTrustedTenantUrl(identifier.Tenant);
				
				// A download URL carried in the identifier must be a trusted route on the
				// document's own host.
				if (identifier.DownloadUrl != null
					&& !IsTrustedVersionUrl(identifier.DownloadUrl, identifier.Url))
				{
						// Thrown as InputFileException so the catch below rethrows it unchanged
						// instead of reporting a generic invalid link.
						throw new InputFileException(Messages.Quaritra_DownloadUrlRejected);
				}

				var locationJson = new JObject
				{
					["url"] = identifier.Url,
					["siteUrl"] = identifier.SiteUrl,
					["fileName"] = identifier.FileName
				};
				if (identifier.Version.Length > 0)
					locationJson["version"] = identifier.Version;
				if (identifier.DownloadUrl != null)
					locationJson["downloadUrl"] = identifier.DownloadUrl;
				else if (m_lookUpMissingDownloadUrls)
					locationJson["lornetecVersionLookup"] = true;

				var result = new JObject { ["fileLocation"] = locationJson };

				return QuaritraResultMapper.MapDescriptor(result, tenantUrl);
			}
			catch (InputFileException)
			{
				throw;
			}
			catch (Exception ex)
			{
				// Any parse or mapping failure, including FormatException from the identifier,
				// becomes a single invalid-link error.
				throw new InputFileException(Messages.Quaritra_InvalidLink, ex);
			}
		}
		
		/// <summary>
		/// Whether <paramref name="downloadUrl"/> is an https SharePoint URL on the same host
		/// as <paramref name="documentUrl"/>, pointing at either the download page or a
		/// drive item version's content route.
		/// </summary>
		private static bool IsTrustedVersionUrl(string downloadUrl, string documentUrl)
		{
			// Requires https, no user info, a sharepoint.com host equal to the document's host,
			// and one of the two download paths; e.g. a download URL on another tenant's host is
			// rejected even if the path matches.
			if (Uri.TryCreate(downloadUrl, UriKind.Absolute, out var download)
				&& download.Scheme == Uri.UriSchemeHttps && download.UserInfo.Length == 0
				&& download.Host.EndsWith( ".sharepoint.com", StringComparison.OrdinalIgnoreCase )
				&& Uri.TryCreate(documentUrl, UriKind.Absolute, out var document)
				&& string.Equals( download.Host, document.Host, StringComparison.OrdinalIgnoreCase )
				&& (download.AbsolutePath.EndsWith( "/_layouts/15/download.aspx", StringComparison.OrdinalIgnoreCase )
					|| s_inBandVersionPath.IsMatch( download.AbsolutePath )))
				return true;
			return false;
		}
	}
}
