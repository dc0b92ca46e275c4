namespace Lornetec.Licensing.Validation
{
    public interface ILicenseSystemInfoGenerator
    {
        /// <summary>
        /// Get the system id.
        /// </summary>
        string GetSystemId();
    }
}
