/*
 * Saves, loads and removes the single activation kept on disk.
 */
namespace Lornetec.Licensing
{
	public interface ILicenseFileManager
	{
		void CreatePersistentInstance(Activation activation);
		Activation GetPersistent();
		void RemovePersistent();
	}
}
