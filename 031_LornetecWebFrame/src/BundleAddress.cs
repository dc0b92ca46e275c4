/*
 * Builds the custom-scheme addresses the embedded app is loaded from, plus the dev server address
 * and the on-disk assets folder.
 */
using System;
using System.IO;

namespace Lornetec.WebFrame;

public static class BundleAddress
{
    public const string LocalDevServer = "http://localhost:3002";

    public const string SchemeName = "localfiles";
    public const string DomainName = "lornetec";
    public const string EntryPoint = "index.html";

    public static string Production => LocalFilesPath(DomainName, EntryPoint);

    public static string LocalFilesRoot => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets");

    public static string GetAddress(string path) => LocalFilesPath(DomainName, path);

    static string LocalFilesPath(string domain, string path)
    {
        return $"{SchemeName}://{domain}/{path}";
    }
}
