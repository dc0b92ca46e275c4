/*
 * Describes where the web bundle is served from. The extension resolves the entry point's address
 * through the provider's own GetBundleAddress.
 */
namespace Lornetec.WebFrame.Abstractions
{
    public interface IBundleResourceProvider
    {
        string SchemeName { get; }
        string DomainName { get; }
        string BundleEntryPoint { get; }

        string LocalBundleServerAddress { get; }
        bool UseLocalBundleServer { get; }
        string GetBundleAddress(string path);
    }

    public static class IBundleResourceProviderExtensions
    {
        /// <summary>
        /// Gives the same result as passing BundleEntryPoint as the path.
        /// </summary>
        public static string GetBundleAddress(this IBundleResourceProvider provider)
        {
            return provider.GetBundleAddress(provider.BundleEntryPoint);
        }
    }
}
