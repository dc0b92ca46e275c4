using Lornetec.HttpListener.CompareTool.Config;

namespace Lornetec.HttpListener.CompareTool.Services
{
    /// <summary>
    /// Reads the Compare button visibility flag from the registry.
    /// </summary>
    public sealed class RegistryOfficeAddinConfigReader : IOfficeAddinConfigReader
    {
        /// <inheritdoc />
        public bool IsCompareOpenHidden() => OfficeAddinConfigurationRegistry.HideCompareOpenButton.Value;
    }
}
