/*
 * Chooses the platform's policy reader once, lazily, and shares it through Current: Windows gets
 * the registry reader and macOS the preferences reader.
 */
using System;
using System.Runtime.InteropServices;
using MacOSPolicyReading;
using WindowsPolicyReading;

namespace Lornetec.Licensing.Desktop
{
    public static class ProductKeyPolicyReaderFactory
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, so Create runs at most once. On any other OS,
        /// Create's PlatformNotSupportedException is cached and rethrown on every access.
        /// </summary>
        private static readonly Lazy<IProductKeyPolicyReader> _current = new Lazy<IProductKeyPolicyReader>(Create);

        public static IProductKeyPolicyReader Current => _current.Value;

        private static IProductKeyPolicyReader Create()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return new WindowsPolicyReader();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return new MacOsPolicyReader();

            throw new PlatformNotSupportedException(
                "Product-key policy reading supports Windows (registry) and macOS (CFPreferences) only.");
        }
    }
}
