/*
 * Supplies the licence file path, which FileLicenseStore resolves afresh on every call.
 */
namespace Lornetec.Licensing.Store
{
    public interface IPersistentLicensePathProvider
    {
        string GetPath();
    }
}
