/*
 * Returns the fingerprint strings that LicenseSystemInfoGenerator hashes into a system id.
 */
namespace Lornetec.Licensing
{
	public interface ISystemFingerprintProvider
	{
		string[] GetPath();
	}
}
