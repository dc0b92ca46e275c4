namespace Lornetec.WebFrame.Abstractions
{
    /// <summary>
    /// Abstraction for accessing embedded bundle resources: HTML/CSS/JS, images, fonts, etc.
    /// </summary>
    public interface IBundleResourceProvider
    {
        string SchemeName { get; }
        string DomainName { get; }
        string BundleEntryPoint { get; }
        /// <summary>
        /// Used when UseLocalBundleServer is enabled, in place of the embedded bundle.
        /// </summary>
        string LocalBundleServerAddress { get; }
        /// <summary>
        /// If <see cref="UseLocalBundleServer"/> is enabled then the bundle will be spun up and you have a local folder to debug.
        /// </summary>
        string LocalFilesRoot { get; }
        bool UseLocalBundleServer { get; }
        /// <summary>
        /// Resolves a path within the bundle to the address the page loads.
        /// </summary>
        string GetBundleAddress(string path);
    }
}
