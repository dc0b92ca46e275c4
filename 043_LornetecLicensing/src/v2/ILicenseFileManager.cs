/*
 * Declares saving, loading and removing the locally stored Activation.
 */
namespace Lornetec.Licensing.v2
{
    public interface ILicenseFileManager
    {
        void CreatePersistentInstance(Activation activation);

        Activation GetPersistent();

        void RemovePersistent();
    }
}
