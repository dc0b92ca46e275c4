/*
 * Supplies the fixed names and addresses shared by the bundled front end: the custom scheme
 * address, the local assets folder, the entry page and the JavaScript object names.
 */
using System;
using System.IO;

namespace Lornetec.FrontendBundle
{
    public class BundleResources
    {
        public static string LocalBundleServerAddress => "http://localhost:3002";

        // This needs to match in ConfigureCef.cs
        public static string SchemeName => "localfiles";

        // This needs to match in ConfigureCef.cs
        public static string DomainName => "lornetec";

        public static string GetAddress(string basePath) => $"{SchemeName}://{DomainName}/{basePath}";

        public static string LocalFilesRoot
        {
            // Resolves to an "assets" folder under the application's base directory, not the
            // current working directory.
            get => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets");
        }

        public static string BundleEntryPoint => "index.html";

        public static string BundleAddress => GetAddress(BundleEntryPoint);

        public static string FromBundleBridgeName => "fromBundle";

        public static string AppManagerName => "bundledAppManager";
    }
}
