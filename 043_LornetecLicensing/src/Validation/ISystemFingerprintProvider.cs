namespace Lornetec.Licensing.Validation
{
    public interface ISystemFingerprintProvider
    {
        /// <summary>
        /// Actual fingerprints vary per platform and therefore each platform needs an implementation of this interface.
        /// </summary>
        string[] GetPath();
    }
}
