namespace Lornetec.FrontendBundle.FileManager
{
    /**
     * Pass to FileManagerConfig to provide an injectable configuration for the file manager
     */
    public interface IFileManagerConfigProvider
    {
        /// <summary>
        /// Read-only; the provider decides the default.
        /// </summary>
        bool HideMinorVersionsByDefault { get; }
    }
}
