/*
 * Picks the platform's policy key reader on first access to Current and shares that instance.
 * Windows and macOS are supported. Elsewhere creation throws PlatformNotSupportedException, which
 * Lazy caches and rethrows on each later access.
 */
using Lornetec.Licensing.Activation.ProductKeys.Backends;
using System.Runtime.InteropServices;

namespace Lornetec.Licensing.Activation.ProductKeys;

public static class ProductKeyPolicyReaderFactory
{
    private static readonly Lazy<IProductKeyPolicyReader> CurrentLazy = new(CreateCurrent);

    public static IProductKeyPolicyReader Current => CurrentLazy.Value;

    private static IProductKeyPolicyReader CreateCurrent()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return new WindowsPolicyProductKeyReader();
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return new MacOsPolicyProductKeyReader();
        }

        throw new PlatformNotSupportedException(
            "Product-key policy reading supports Windows (registry) and macOS (CFPreferences) only.");
    }
}
