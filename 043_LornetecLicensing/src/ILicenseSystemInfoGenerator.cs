/*
 * Supplies the current machine's id, which activations are compared against.
 */
namespace Lornetec.Licensing
{
	public interface ILicenseSystemInfoGenerator
	{
		string GetSystemId();
	}
}
