using System;
using System.Collections.Generic;
using System.Linq;

using Lornetec.Dms.Quaritra.Rest;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Quaritra
{
	/// <summary>
	/// Renvobex 365 implementation of <see cref="IDmsInputFileVersionsProvider{TInputFileDescriptor}"/>.
	///
	/// Asks the tenant for a document's version history and maps each entry onto an
	/// <see cref="QuaritraFileDescriptor"/> for that version.
	/// </summary>
	public sealed class QuaritraFileVersionsProvider
		: IDmsInputFileVersionsProvider<QuaritraFileDescriptor>
	{
		private static readonly ILog Log =
			LogManager.GetLogger(typeof( QuaritraFileVersionsProvider ));

		private readonly IQuaritraRestClient m_restClient;
		private readonly Func<string> m_defaultTenantUrl;

		/// <param name="restClient">
		/// Performs the version-history request.
		/// </param>
		/// <param name="defaultTenantUrl">
		/// Supplies the default tenant. Used only as a fallback when the descriptor does not
		/// carry a usable tenant URL.
		/// </param>
		public QuaritraFileVersionsProvider(
			IQuaritraRestClient restClient, Func<string> defaultTenantUrl )
		{
			m_restClient = restClient;
			m_defaultTenantUrl = defaultTenantUrl;
		}

		public IEnumerable<QuaritraFileDescriptor> GetVersionsDescending(
			QuaritraFileDescriptor inputFile)
		{
			// The descriptor's own tenant wins; the default is consulted only when that one is
			// missing or does not normalise.
			var tenantUrl = ResolveTenantUrl(inputFile);
			if (tenantUrl == null)
			{
				Log.Warn(
					$"Renvobex 365 version list unavailable: no tenant URL for "
						+ $"{inputFile.OriginalFileName}." );
				// Falling back to the input file alone keeps the caller working with just the
				// current version instead of failing.
				return Single(inputFile);
			}

			var url = ReadTrimmedString(inputFile, "url");
			var siteUrl = ReadTrimmedString(inputFile, "siteUrl");
			if (url == null || siteUrl == null)
			{
				Log.Warn(
					$"Renvobex 365 version list unavailable: {inputFile.OriginalFileName} is "
						+ "missing 'url' or 'siteUrl'." );
				return Single(inputFile);
			}

			// Optional: a missing drive type is simply left out of every version descriptor.
			var driveType = ReadTrimmedString(inputFile, "driveType");

			QuaritraDocumentVersions versions;
			try
			{
				versions = m_restClient.GetDocumentVersions(tenantUrl, url, siteUrl);
			}
			catch (QuaritraNotAuthenticatedException ex)
			{
				// An authentication failure degrades to the single input file rather than an
				// error, so an unsigned session still works.
				Log.Warn(
					"Renvobex 365 version list unavailable: " + ex.Message );
				return Single(inputFile);
			}
			catch (InputFileException)
			{
				// Rethrown as is so an InputFileException from the client is not wrapped a second
				// time below.
				throw;
			}
			catch (Exception ex)
			{
				// Every other failure is surfaced as an InputFileException, keeping the original
				// as the inner exception.
				throw new InputFileException( ex.Message, ex );
			}

			// Newest first.
			return versions.Versions
				.OrderByDescending( v => v.Version, QuaritraDocumentVersions.VersionComparer )
				.Select( v => ToDescriptor(
					inputFile.OriginalFileName, tenantUrl, url, siteUrl,
					versions.DriveItemId, driveType, v) )
				.ToArray();
		}

		private static QuaritraFileDescriptor[] Single( QuaritraFileDescriptor inputFile )
		{
			return new[] { inputFile };
		}

		private Uri ResolveTenantUrl( QuaritraFileDescriptor inputFile )
		{
			var fromDescriptor = QuaritraTenantUrl.TryNormalize(
				ReadTrimmedString( inputFile, "tenantUrl" ) );
			return fromDescriptor
				?? QuaritraTenantUrl.TryNormalize( m_defaultTenantUrl() );
		}

		/// <summary>
		/// Builds the per-version descriptor.
		///
		/// <para>
		/// The document <c>url</c> and <c>siteUrl</c> identify the file rather than a specific
		/// version, so every version shares them; the version label tells them apart.
		/// </para>
		/// </summary>
		private static QuaritraFileDescriptor ToDescriptor(
			FileName originalFileName, Uri tenantUrl, string url, string siteUrl,
			string driveItemId, string driveType, QuaritraDocumentVersion version)
		{
			var location = new JObject
			{
				["url"] = url,
				["siteUrl"] = siteUrl,
				["fileName"] = originalFileName.ToString(),
				["version"] = version.Version,
				["tenantUrl"] = tenantUrl.AbsoluteUri.TrimEnd( '/' ),
				["lornetecVersionLookup"] = true
			};
			// Null values are left out instead of written as JSON nulls, so readers can treat an
			// absent key as unknown.
			if (driveItemId != null) location["driveItemId"] = driveItemId;
			if (driveType != null) location["driveType"] = driveType;

			var metadata = new JObject
			{
				["version"] = version.Version,
				["isLatestVersion"] = version.IsLatestVersion
			};
			// The version's creation time and author are stored as the descriptor's modified time
			// and modifier.
			if (version.Created != null) metadata["modified"] = version.Created;
			if (version.CreatedByName != null) metadata["modifiedBy"] = version.CreatedByName;
			if (version.CheckinComment != null) metadata["checkinComment"] = version.CheckinComment;

			return new QuaritraFileDescriptor(originalFileName, metadata, location);
		}

		private static string ReadTrimmedString(QuaritraFileDescriptor inputFile, string name)
		{
			return inputFile.ReadField( name );
		}
	}
}
