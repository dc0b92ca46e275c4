using Lornetec.HttpListener.CompareTool.Config;

namespace Lornetec.HttpListener.CompareTool.Services;

/// <summary>
/// Reads Redline in Email button visibility flags from the registry.
/// </summary>
public sealed class RegistryRedlineInEmailConfigReader : IRedlineInEmailConfigReader
{
    /// <summary>
    /// True means the Create New Email button should be hidden.
    /// </summary>
    public bool IsCreateNewEmailButtonHidden() => OfficeAddinConfigurationRegistry.HideCreateNewEmailButton.Value;
}
