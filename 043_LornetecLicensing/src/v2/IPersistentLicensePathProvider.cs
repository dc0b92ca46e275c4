/*
 * Declares where the stored activation file lives, as a path string.
 */
namespace Lornetec.Licensing.v2
{
    public interface IPersistentLicensePathProvider
    {
        string Get();
    }
}
