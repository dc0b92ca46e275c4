using System.Security.Cryptography;
using System.Text;

using Lornetec.Licensing.Properties;

namespace Lornetec.Licensing.Validation;

public static class LicenseUtils
{
	/// <summary>
	/// Expects an even-length hex string; an odd trailing character is ignored and a non-hex pair
	/// throws FormatException.
	/// </summary>
	public static byte[] ConvertHexStringToByteArray( string signature )
	{
		byte[] result = new byte[signature.Length / 2];

		for ( int i = 0; i < result.Length; i++ )
			result[i] = Convert.ToByte( signature.Substring( i * 2, 2 ), 16 );

		return result;
	}

	private static string GetHashHexHelper( HashAlgorithm hashAlgorithm, byte[] input )
	{
		byte[] rawResult = hashAlgorithm.ComputeHash( input );

		StringBuilder sb = new StringBuilder();

		// Uppercase invariant hex, two characters per byte: a SHA256 gives 64 characters.
		foreach ( byte t in rawResult )
			sb.Append( t.ToString( "X2", System.Globalization.CultureInfo.InvariantCulture ) );

		return sb.ToString();
	}

	/// <summary>
	/// Hash list with a separator (the offline expected-system-id form).
	/// </summary>
	public static string GetHash( HashAlgorithm hashAlgorithm
		, string[] fingerprints
		, string separator = "\0" )
	{
		// byte array of our variables.
		byte[] input = GetSigningBlob( fingerprints, Encoding.Unicode, separator );

		return GetHashHexHelper( hashAlgorithm, input );
	}

	/// <summary>
	/// The fingerprints joined by <paramref name="separator"/> in the given encoding: the
	/// byte representation a licence signature/system-id hash is computed over.
	/// </summary>
	public static byte[] GetSigningBlob( string[] fingerprints, Encoding encoding,
		string separator = "\0" )
	{
		// Join order matters: the same fingerprints in a different order give a different hash.
		string joinedString = string.Join( separator, fingerprints );
		return encoding.GetBytes( joinedString );
	}


	public static string RsaPublicKey
	{
		get { return Resources.pubkey_v2; }
	}

	/// <summary>
	/// Strict: at exactly the expiry instant the licence is no longer active.
	/// </summary>
	public static bool IsActive( DateTime utcNow, DateTime licenseExpiresOn )
	{
		return utcNow < licenseExpiresOn;
	}

	public static DateTime AddDaysSaturating( DateTime date, int days )
	{
		// Checked against the remaining range first because DateTime.AddDays throws on overflow;
		// the result clamps to Max/MinValue with the input's Kind.
		if ( days > ( DateTime.MaxValue - date ).TotalDays )
			return DateTime.SpecifyKind( DateTime.MaxValue, date.Kind );

		if ( days < -( date - DateTime.MinValue ).TotalDays )
			return DateTime.SpecifyKind( DateTime.MinValue, date.Kind );

		return date.AddDays( days );
	}

	/// <summary>
	/// Compares the hex hash of the UTF-16 input with the given hash, ignoring case.
	/// </summary>
	public static bool VerifyHash( HashAlgorithm hashAlgorithm, string input, string hash )
	{
		// byte array of our variables.
		byte[] data = Encoding.Unicode.GetBytes( input );

		string userHash = GetHashHexHelper( hashAlgorithm, data ); // HEX String

		// Case-insensitive so lowercase stored hashes match the uppercase output of
		// GetHashHexHelper.
		return StringComparer.OrdinalIgnoreCase.Compare( userHash, hash ) == 0;
	}
}
