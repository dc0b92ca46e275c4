namespace Lornetec.CompareTool.CustomControls;

/// <summary>
/// Provides methods to configure the window settings according to the typical per window needs.
/// </summary>
public interface IWindowConfigurationProvider
{
    /// <summary>
    /// Title shown for the window this provider configures.
    /// </summary>
    public string WindowTitle { get; }
}
