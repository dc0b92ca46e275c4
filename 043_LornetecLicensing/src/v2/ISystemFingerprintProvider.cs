/*
 * Declares the machine fingerprint strings that are hashed into the system id.
 */
namespace Lornetec.Licensing.v2
{
    public interface ISystemFingerprintProvider
    {
        string[] Get();
    }
}
