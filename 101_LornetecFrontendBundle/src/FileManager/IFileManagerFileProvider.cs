/*
 * Declares the operations a file manager calls to browse and change items addressed by
 * IItemLocator. Lookups, folder creation, renaming and deleting are asynchronous and each returns
 * an IFileManagerResult. Mapping between locators and input files, saving a local file, tracking
 * the last location and switching heavy-usage mode are synchronous.
 */
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.FileManager;

namespace Lornetec.FrontendBundle.FileManager
{
    /**
     * Pass to FileManagerConfig to provide an injectable method of creating/loading documents
     */
    public interface IFileManagerFileProvider
    {
        Task<IFileManagerResult> GetItemDetails(IItemLocator locator);

        Task<IFileManagerResult> GetParentLocator(IItemLocator locator);

        Task<IFileManagerResult> CreateFolderItem(
            IItemLocator destinationLocator,
            string name
        );

        Task<IFileManagerResult> RenameItem(
            IItemLocator locator,
            string name
        );

        Task<IFileManagerResult> DeleteItem(
            IItemLocator locator
        );

        /// <summary>
        /// The two mapping methods convert in opposite directions between an IItemLocator and an
        /// IInputFile.
        /// </summary>
        IInputFile MapLocatorToInputFile(IItemLocator locator);
        IItemLocator MapInputFileToLocator(IInputFile inputFile);

        void SaveFile(IItemLocator destinationLocator, string localPath,
            string name);

        IItemLocator GetLastLocation();
        void SetLastLocation(IItemLocator locator);

        void SetHeavyUsageModeEnabled(bool enabled);
    }
}
