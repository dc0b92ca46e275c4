using Lornetec.Dms.Imanage.Auth;
using IOPath = System.IO.Path;
using Directories = Lornetec.Utilities.NetStandard.Directories;

namespace Lornetec.Sweeper.UI.Shell.Windows.Dms
{
    /// <summary>
    /// Sweeper's implementation of <see cref="IImanageTokenStorePathProvider"/> — a per-user directory
    /// for the iManage token store, below the application's data directory.
    /// </summary>
    internal sealed class SweeperImanageTokenStorePathProvider : IImanageTokenStorePathProvider
    {
        /// <summary>
        /// The token directory sits under the application data directory in a fixed subfolder.
        /// </summary>
        public string TokensDirectory => IOPath.Combine(Directories.ZaldeRexAppData, "iManageTokens");
    }
}
