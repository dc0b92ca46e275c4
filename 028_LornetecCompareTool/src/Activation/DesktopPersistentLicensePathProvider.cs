/*
 * Returns the path of the persisted license file inside the product's local app-data directory,
 * creating that directory first; if creating it fails, the error goes to the shared exception
 * handler and the path is still returned.
 */
using System.IO;
using Lornetec.ExceptionHandling;
using Lornetec.Licensing;
using Lornetec.Settings;

namespace Lornetec.CompareTool.Activation
{
    public class DesktopPersistentLicensePathProvider : IPersistentLicensePathProvider
    {
        public string GetPath()
        {
            string directory = ProductDirectories.ElraVanLocalAppData;
            try
            {
                Directory.CreateDirectory(directory);
            }
            catch (System.Exception e)
            {
                ExceptionsPubSub.Instance.RequestHandling(e);
            }

            return Path.Combine(directory, "license.json");
        }
    }
}
