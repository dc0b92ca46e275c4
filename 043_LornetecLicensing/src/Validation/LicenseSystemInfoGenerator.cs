using System.Security.Cryptography;

namespace Lornetec.Licensing.Validation;

/// <summary>
/// Computes this machine's system id from the fingerprint list and caches it per instance.
/// </summary>
public class LicenseSystemInfoGenerator : ILicenseSystemInfoGenerator
{
	private ISystemFingerprintProvider _fingerprintProvider;
	private string _systemId;

	public LicenseSystemInfoGenerator( ISystemFingerprintProvider systemFingerprintProvider )
	{
		_fingerprintProvider = systemFingerprintProvider;
	}

	public string GetSystemId()
	{
		// Not locked: concurrent first calls may both compute, which yields the same value.
		if ( _systemId is not null )
			return _systemId;

		string[] current = _fingerprintProvider.GetPath();
		string systemId = GetSystemIdFor( current );
		// An empty fingerprint list still hashes (to the hash of no bytes) but is returned
		// uncached.
		if ( current.Length > 0 )
		{
			// don't cache an empty read: a later read may succeed.
			_systemId = systemId;
		}
		return systemId;
	}

	/// <summary>
	/// The SHA256 (hex) system id for a list of fingerprint strings: SHA256 over their UTF-16
	/// concatenation, separated by '|'.
	/// </summary>
	public static string GetSystemIdFor( string[] fingerprints )
	{
		using SHA256 sha256 = SHA256.Create();
		// Separator "|" here, unlike the "\0" default of GetHash, so ids only match if both sides
		// use "|".
		return LicenseUtils.GetHash( sha256, fingerprints, "|" );
	}
}
