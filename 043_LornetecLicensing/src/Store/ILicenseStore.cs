/*
 * Reads, writes and deletes the stored licence as one string.
 */
namespace Lornetec.Licensing.Store
{
    public interface ILicenseStore
    {
        string Load();
        void Save(string json);
        void Remove();
    }
}
