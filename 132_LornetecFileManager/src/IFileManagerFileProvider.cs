/*
 * Backend contract for item operations and for converting between IItemLocator values and the
 * Lornetec.Dms IInputFile type. Item queries and edits return Task<IFileManagerResult>
 * asynchronously. Mapping, saving, last-location tracking and the heavy-usage switch are
 * synchronous calls.
 */
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;

namespace Lornetec.FileManager
{
    public interface IFileManagerFileProvider
    {
        Task<IFileManagerResult> GetItemDetails(IItemLocator locator);
        Task<IFileManagerResult> GetParentLocator(IItemLocator locator);
        Task<IFileManagerResult> CreateFolderItem(IItemLocator destinationLocator, string name);
        Task<IFileManagerResult> RenameItem(IItemLocator locator, string name);
        Task<IFileManagerResult> DeleteItem(IItemLocator locator);
        IInputFile MapLocatorToInputFile(IItemLocator locator);
        IItemLocator MapInputFileToLocator(IInputFile inputFile);
        void SaveFile(IItemLocator destinationLocator, string localPath, string name);
        IItemLocator GetLastLocation();
        void SetLastLocation(IItemLocator locator);
        void SetHeavyUsageModeEnabled(bool enabled);
    }
}
