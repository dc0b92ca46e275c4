namespace Lornetec.HttpListener.CompareTool.Services;

/// <summary>
/// Reads the Redline in Email button visibility settings.
/// </summary>
public interface IRedlineInEmailConfigReader
{
    /// <summary>
    /// True means the Create New Email button should be hidden.
    /// </summary>
    bool IsCreateNewEmailButtonHidden();
}
