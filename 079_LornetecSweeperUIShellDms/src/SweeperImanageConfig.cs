using Lornetec.Dms.Imanage.Config;

namespace Lornetec.Sweeper.UI.Shell.Dms;

/// <summary>
/// <see cref="IImanageConfig"/> implementation for the Sweeper Settings
/// app. Supplies the iManage client ID; the persistent session cache
/// is not used.
/// </summary>
internal sealed class SweeperImanageConfig : IImanageConfig
{
    public string ClientId => "YOUR-IMANAGE-CLIENT-ID";
    /// <summary>
    /// Sign-in sessions are not kept between runs.
    /// </summary>
    public bool UsePersistentSessionCache => false;
}
