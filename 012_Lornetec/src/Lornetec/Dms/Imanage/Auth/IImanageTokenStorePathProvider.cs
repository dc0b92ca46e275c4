namespace Lornetec.Dms.Imanage.Auth {
    // Provides the iManage token land path, centralizing root path (automatically generates Lornetec folder)
    public interface IImanageTokenStorePathProvider {
        /// <summary>
        /// Root directory where token files are written.
        /// </summary>
        string TokensDirectory { get; }
    }
}
