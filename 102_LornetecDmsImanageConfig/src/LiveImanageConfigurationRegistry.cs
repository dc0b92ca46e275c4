/*
 * Binds IImanageConfigurationRegistry to the static settings. Each property reads or writes the
 * matching setting's Value or IsReadOnly on every access and caches nothing, so changes made
 * elsewhere show up at the next read.
 */
namespace Lornetec.Dms.Imanage.Config
{
    /// <summary>
    /// Reads and writes the raw iManage registry header strings by delegating
    /// directly to <see cref="ImanageConfigurationRegistry"/>.
    /// </summary>
    public sealed class LiveImanageConfigurationRegistry : IImanageConfigurationRegistry
    {
        public string EndpointsCsvPolicy => ImanageConfigurationRegistry.ImanageEndpointsCsvPolicy.Value;
        public bool   EndpointsCsvPolicyIsReadOnly => ImanageConfigurationRegistry.ImanageEndpointsCsvPolicy.IsReadOnly;

        /// <summary>
        /// Assigning here changes the stored selection that RegistryImanageEndpointStore reads back
        /// through GetSelectedEndpoint.
        /// </summary>
        public string SelectedEndpointUrl
        {
            get => ImanageConfigurationRegistry.ImanageSelectedEndpointUrl.Value;
            set => ImanageConfigurationRegistry.ImanageSelectedEndpointUrl.Value = value;
        }

        public string EndpointsJson
        {
            get => ImanageConfigurationRegistry.ImanageEndpointsJson.Value;
            set => ImanageConfigurationRegistry.ImanageEndpointsJson.Value = value;
        }

        /// <summary>
        /// When this setting is read-only, RegistryImanageEndpointStore treats this URL as enforced
        /// policy rather than as a local endpoint.
        /// </summary>
        public string LegacyOnPremUrl => ImanageConfigurationRegistry.ImanageOnPremisesServerUrl.Value;
        public bool   LegacyOnPremUrlIsReadOnly => ImanageConfigurationRegistry.ImanageOnPremisesServerUrl.IsReadOnly;
    }
}
