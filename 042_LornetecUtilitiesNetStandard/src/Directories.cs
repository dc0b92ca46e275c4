using System.Runtime.InteropServices;

namespace Lornetec.Utilities.NetStandard;

/// <summary>
/// Per-user folders the products store their data in. Partial, so each product's folders can be
/// added in their own file.
/// </summary>
public static partial class Directories
{
    /// <summary>
    /// The ZaldeRex (Lornetec Clean) data folder: Library/Application Support/ZaldeRex on macOS,
    /// LocalApplicationData/ZaldeRex elsewhere. Computed on each read.
    /// </summary>
    public static string ZaldeRexAppData =>
        RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
            ? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "Library",
                "Application Support",
                "ZaldeRex")
            : Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "ZaldeRex");
}
