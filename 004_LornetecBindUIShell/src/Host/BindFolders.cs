using System;
using System.IO;

namespace Lornetec.Bind.UI.Shell.Host;

/// <summary>
/// The folders the shell hands the host.
/// </summary>
/// <param name="AppData">
/// Bind's data folder.
/// </param>
/// <param name="Matters">
/// The matters parent: one ordinary folder per matter, holding its Export.
/// </param>
/// <param name="Store">
/// The matter-store root; the iManage tokens live under it.
/// </param>
/// <param name="Exports">
/// The fresh bundle's default = the user's Documents.
/// </param>
/// <param name="Confined">
/// Set when the launch was redirected through <c>Lornetec:InstallRoot</c>
/// (<see cref="BindShellOptions.StoreRoot"/>). Then <see cref="AppData"/> and
/// <see cref="ImanageTokens"/> live inside the redirected Store.
/// </param>
public sealed record BindFolders(
    string AppData, string Matters, string Store, string Exports, bool Confined = false)
{
    /// <summary>
    /// The per-user locations every normal launch gets: roaming AppData, Documents\Bind, the matter
    /// store's default root, and Documents for the fresh bundle export.
    /// </summary>
    public static BindFolders ForUser() => new(
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Lornetec", "Bind"),
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Bind"),
        Lornetec.Bind.Engine.Matter.MatterStore.DefaultRoot,
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
        Confined: false);

    /// <summary>
    /// Resolves <see cref="ForUser"/> or the redirected layout from the shell options.
    /// Install redirect: AppData, Store and its iManage token cache live under the store root; Matters
    /// and Exports sit at DocumentsDir, or the store's Documents folder. A partial redirect with only
    /// DocumentsDir keeps the default Store but places Matters and Exports at DocumentsDir. Its AppData
    /// and token cache follow the user.
    /// </summary>
    public static BindFolders For(BindShellOptions options)
    {
        // Only StoreRoot turns on confinement. DocumentsDir alone never does.
        string? store = options.StoreRoot;
        if (store == null)
        {
            string? documents = options.DocumentsDir;
            // With DocumentsDir only, Matters and Exports both move there. AppData, Store and the
            // token cache stay per-user, and Confined stays false.
            return documents == null
                ? ForUser()
                : ForUser() with { Matters = documents, Exports = documents };
        }

        // For example, StoreRoot D:\B with no DocumentsDir puts Matters and Exports at
        // D:\B\Documents.
        string documentsRoot = options.DocumentsDir ?? Path.Combine(store, "Documents");
        // AppData and Store are both the store root, so with the example above ImanageTokens is
        // D:\B\iManageTokens.
        return new BindFolders(
            store,
            documentsRoot,
            store,
            documentsRoot,
            Confined: true);
    }

    /// <summary>
    /// The roots the install redirect confines matter paths to, and the startup reopens hand it
    /// (<c>IMatterLibrarian.PartitionReopenPaths</c>). Null on a normal launch, which is the feature
    /// off.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string>? MatterRoots =>
        Confined ? [Store, Matters] : null;

    /// <summary>
    /// The roots <c>MatterService.ClassifyTransient</c> asks about:
    /// the temp folder and the browser and Outlook attachment caches.
    /// Null under confinement, which leaves the feature off.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string>? TransientRoots =>
        Confined ? null :
        [
            Path.GetTempPath(),
            Path.Combine(LocalAppData, "Microsoft", "Windows", "INetCache"),
            Path.Combine(LocalAppData, "Microsoft", "Olk"),
        ];

    /// <summary>
    /// Read on every access rather than cached.
    /// </summary>
    private static string LocalAppData =>
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    /// <summary>Where the iManage tokens are written.</summary>
    public string ImanageTokens => Path.Combine(Store, "iManageTokens");
}
