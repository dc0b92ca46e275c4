/*
 * Declares a source of the identifier for the current machine.
 */
namespace Lornetec.Licensing.v2
{
    public interface ILicenseSystemInfoGenerator
    {
        string GetSystemId();
    }
}
