using System.Runtime.InteropServices;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Settings;

/// <summary>
/// Collection of directories used to store configuration and logs for different Lornetec
/// products and services. Keep in mind that the READMEs for Lornetec Clean, Desktop,
/// HttpListener, Vsto, etc also define directories. Please ensure these values are kept in sync.
/// </summary>
public static class ProductDirectories
{
    /// <summary>
    /// Computed on each read rather than stored, so the platform check decides between Application
    /// Support on macOS and local app data elsewhere.
    /// </summary>
    public static string ZaldeRexAppData
    {
        get
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                ? GetAppSupportDir().Child("ZaldeRex")
                : Environment
                    .GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                    .Child("ZaldeRex");
        }
    }

    /// <summary>
    /// Evaluated once when the class first loads; the Desktop and Vsto folders never branch on
    /// macOS.
    /// </summary>
    public static readonly string ElraVanLocalAppData = Environment
        .GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
        .Child("ElraVan");

    public static readonly string LornetecVstoAppData = Environment
        .GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
        .Child("LornetecVsto");

    /// <summary>
    /// On macOS logs go under Library/Logs; elsewhere they nest inside the app-data folder, for
    /// example LocalApplicationData/ZaldeRex/lornetec-clean.
    /// </summary>
    public static string ZaldeRexLogs
    {
        get
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                ? GetLogsDir().Child("ZaldeRex")
                : ZaldeRexAppData.Child("lornetec-clean");
        }
    }

    /// <summary>
    /// Machine-wide CommonApplicationData rather than per-user, since the service's logs live under
    /// Lornetec/HttpListener/logs.
    /// </summary>
    public static readonly string WindowsServiceLogs = Environment
        .GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
        .Child("Lornetec")
        .Child("HttpListener")
        .Child("logs");

    /// <summary>
    /// Built from the user profile because the macOS Library folders are not exposed as special
    /// folders here.
    /// </summary>
    private static string GetAppSupportDir() =>
        Environment
            .GetFolderPath(Environment.SpecialFolder.UserProfile)
            .Child("Library")
            .Child("Application Support");

    private static string GetLogsDir() =>
        Environment
            .GetFolderPath(Environment.SpecialFolder.UserProfile)
            .Child("Library")
            .Child("Logs");
}
