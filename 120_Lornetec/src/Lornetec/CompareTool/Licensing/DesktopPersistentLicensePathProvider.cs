using System;
using System.IO;
using Lornetec.ExceptionHandling;
using Lornetec.Licensing.Store;
using Lornetec.Settings;

namespace Lornetec.CompareTool.Licensing
{
    /// <summary>
    /// Resolves the persistent license-cache file path inside
    /// <c>ProductDirectories.ElraVanLocalAppData</c>, creating
    /// the directory when it does not exist yet.
    /// </summary>
    public class DesktopPersistentLicensePathProvider : IPersistentLicensePathProvider, Lornetec.Licensing.IPersistentLicensePathProvider
    {
        public string GetPath()
        {
            var directory = ProductDirectories.ElraVanLocalAppData;
            try
            {
                // CreateDirectory does nothing if the folder already exists, so calling it on
                // every lookup is harmless.
                Directory.CreateDirectory(directory);
            }
            catch (Exception e)
            {
                // A failure is reported but not rethrown, so a path is still returned and a later
                // read or write of the file may fail instead.
                ExceptionsPubSub.Instance.RequestHandling(
                    e,
                    LogLevel.Minor);
            }

            // The file name is fixed, so every caller shares one cache file per user.
            return Path.Combine(directory, "license.json");
        }
    }
}
