/*
 * Gives the file path where the saved activation is kept.
 */
namespace Lornetec.Licensing;

public interface IPersistentLicensePathProvider
{
	string GetPath();
}
