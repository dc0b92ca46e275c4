using System;
using System.IO;
using Lornetec.Dms.Imanage.Auth;

namespace Lornetec.CompareTool.Ioc;

/// <summary>
/// Places the iManage sign-in token store in the user's local application data folder.
/// </summary>
internal sealed class CompareImanageTokenStorePathProvider : IImanageTokenStorePathProvider
{
    /// <summary>
    /// Tokens are kept per user and per machine, under the local, non-roaming application data
    /// folder.
    /// </summary>
    public string TokensDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ElraVan",
        "iManageTokens");
}
