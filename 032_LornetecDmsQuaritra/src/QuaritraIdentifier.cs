using System;
using System.Buffers.Text;
using System.Text;

namespace Lornetec.Dms.Quaritra
{
	/// <summary>
	/// The link identifier for an Renvobex 365 document, in the form:
	///
	/// <code>quaritra:&lt;file-name&gt;:&lt;url&gt;:&lt;site-url&gt;:&lt;version&gt;:&lt;tenant&gt;[:&lt;download-url&gt;]</code>
	///
	/// <para>
	/// Every part except the version is the base64url-encoded UTF-8 bytes of its value, so
	/// values that contain <c>:</c> cannot be confused with the separators. The version is
	/// written as plain trimmed text.
	/// </para>
	/// </summary>
	internal sealed class QuaritraIdentifier
	{
		/// <summary>
		/// The marker every identifier of this connector starts with.
		/// </summary>
		public const string Prefix = "quaritra:";

		private static readonly char[] s_unrepresentableCharacters = { '&', '"', '\r', '\n' };

		private QuaritraIdentifier(
			string fileName, string url, string siteUrl, string version, string tenant,
			string downloadUrl)
		{
			FileName = fileName;
			Url = url;
			SiteUrl = siteUrl;
			Version = version;
			Tenant = tenant;
			DownloadUrl = downloadUrl;
		}

		/// <summary>The user's bare document file name.</summary>
		public string FileName { get; }

		/// <summary>The version-independent document URL that identifies the file.</summary>
		public string Url { get; }

		/// <summary>The tenant site URL.</summary>
		public string SiteUrl { get; }

		/// <summary>
		/// The selected version label. Empty when the link carries no version.
		/// </summary>
		public string Version { get; }

		/// <summary>The tenant URL.</summary>
		public string Tenant { get; }

		/// <summary>
		/// The version's own download URL, or <c>null</c> when the link carries none.
		/// </summary>
		public string DownloadUrl { get; }

		/// <summary>Whether <paramref name="value"/> is one of this connector's identifiers.</summary>
		public static bool HasPrefix(string value)
		{
			return value.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase);
		}
		
		/// <summary>
		/// Serialises the identifier for a document.
		/// </summary>
		public static string Link(
			string fileName, string url, string siteUrl, string version, string tenant,
			string downloadUrl = null)
		{
			// The tenant always follows the four resource parts, so a link has six parts, or seven
			// with a download URL.
			var link = ResourcePath( fileName, url, siteUrl, version ) + ":" + Encode( tenant );
			if (downloadUrl != null) link += ":" + Encode( downloadUrl );
			return link;
		}
		
		public static string ResourcePath( string fileName, string url, string siteUrl, string version )
		{
			// Only the version is written raw; it must not contain ':' or it would add a part and
			// the link would fail to parse.
			const char innerSeparator = ':';
			string[] parts = { Encode( fileName ), Encode( url ), Encode( siteUrl ), Normalise( version ) };
			return Prefix + string.Join( innerSeparator, parts );
		}

		/// <summary>
		/// Parses an identifier written by <see cref="Link"/>.
		/// </summary>
		/// <exception cref="FormatException">
		/// The identifier lacks the prefix, has the wrong number of parts, holds a part that
		/// is not valid base64url, misses a required value, or carries a version containing a
		/// double quote, an ampersand or a line break.
		/// </exception>
		public static QuaritraIdentifier ParseLink(string identifier)
		{
			if (!HasPrefix( identifier )) throw new FormatException( "missing the quaritra: prefix" );

			var parts = identifier.Split( ':' );
			// Base64url never produces ':', so any count other than 6 or 7 means a malformed link,
			// e.g. a version containing ':'.
			if (parts.Length < 6 || parts.Length > 7)
				throw new FormatException( $"expected 6 or 7 parts, got {parts.Length}" );

			// An empty seventh part is accepted and treated the same as no download URL.
			var downloadUrl = parts.Length == 7 ? DecodeOrEmpty( parts[ 6 ] ) : string.Empty;

			return new QuaritraIdentifier(
				Required( parts[ 1 ], "file name" ),
				Required( parts[ 2 ], "document URL" ),
				Required( parts[ 3 ], "site URL" ),
				ValidateTransportValue( parts[ 4 ] ),
				Required( parts[ 5 ], "tenant" ),
				downloadUrl.Length > 0 ? downloadUrl : null );
		}
		
		private static string ValidateTransportValue( string value )
		{
			// Rejects characters that cannot be carried safely in the version value; the check
			// runs before trimming, so a trailing line break is also rejected.
			if (value.IndexOfAny( s_unrepresentableCharacters ) >= 0)
				throw new FormatException(
					"the version holds a quote, '&' or a line break" );

			return value.Trim();
		}

		private static string Required( string part, string name )
		{
			var value = DecodeOrEmpty( part );
			// Decoded values are trimmed first, so a part holding only whitespace counts as
			// missing.
			if (value.Length <= 0) throw new FormatException( "missing " + name );

			return value;
		}

		private static string DecodeOrEmpty( string part )
		{
			try
			{
				// Decode errors are rewrapped so callers see one FormatException message for any
				// bad part.
				return Encoding.UTF8.GetString( Base64Url.DecodeFromChars(part.AsSpan()) ).Trim();
			}
			catch (FormatException ex)
			{
				throw new FormatException( "a part is not valid base64url", ex );
			}
		}

		/// <summary>
		/// Encodes a value for the link. A missing value is written as an empty part, so the
		/// position of every part inside the link stays explicit.
		/// </summary>
		private static string Encode( string value )
		{
			return Base64Url.EncodeToString(Encoding.UTF8.GetBytes(Normalise(value)));
		}
		
		private static string Normalise(string value)
		{
			// Null and whitespace both become the empty string, which encodes to an empty part.
			return value?.Trim() ?? string.Empty;
		}
	}
}
