/*
 * Reads the client id and the session-cache flag from ImanageConfigurationRegistry, and uses
 * DefaultImanageConfig's client id when NullIfEmpty yields null.
 */
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Dms.Imanage.Config;

public class ImanageConfig(DefaultImanageConfig defaultConfig) : IImanageConfig
{
    public string ClientId =>
        ImanageConfigurationRegistry.ImanageOnPremisesClientId.Value.NullIfEmpty() ?? defaultConfig.ClientId;

    public bool UsePersistentSessionCache => ImanageConfigurationRegistry.ImanagePersistentSessionEnabled.Value;
}
