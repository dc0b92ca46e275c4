/*
 * Resolves the provider's default bundle address by passing its own BundleEntryPoint to
 * GetBundleAddress.
 */
namespace Lornetec.WebFrame.Abstractions
{
    public static class IBundleResourceProviderExtensions
    {
        public static string GetBundleAddress(this IBundleResourceProvider provider)
        {
            return provider.GetBundleAddress(provider.BundleEntryPoint);
        }
    }
}
