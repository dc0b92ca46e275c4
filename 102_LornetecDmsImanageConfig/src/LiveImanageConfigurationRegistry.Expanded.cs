/*
 * Exposes the raw endpoint settings of ImanageConfigurationRegistry as instance members of
 * IImanageConfigurationRegistry, passing every read and write straight through. Only
 * SelectedEndpointUrl and EndpointsJson can be assigned here, and both IsReadOnly members pass on
 * each setting's own flag.
 */
namespace Lornetec.Dms.Imanage.Config;

public sealed class LiveImanageConfigurationRegistry : IImanageConfigurationRegistry
{
    public string EndpointsCsvPolicy => ImanageConfigurationRegistry.ImanageEndpointsCsvPolicy.Value;
    public bool EndpointsCsvPolicyIsReadOnly => ImanageConfigurationRegistry.ImanageEndpointsCsvPolicy.IsReadOnly;
    public string SelectedEndpointUrl { get => ImanageConfigurationRegistry.ImanageSelectedEndpointUrl.Value; set => ImanageConfigurationRegistry.ImanageSelectedEndpointUrl.Value = value; }
    public string EndpointsJson { get => ImanageConfigurationRegistry.ImanageEndpointsJson.Value; set => ImanageConfigurationRegistry.ImanageEndpointsJson.Value = value; }
    public string LegacyOnPremUrl => ImanageConfigurationRegistry.ImanageOnPremisesServerUrl.Value;
    public bool LegacyOnPremUrlIsReadOnly => ImanageConfigurationRegistry.ImanageOnPremisesServerUrl.IsReadOnly;
}
