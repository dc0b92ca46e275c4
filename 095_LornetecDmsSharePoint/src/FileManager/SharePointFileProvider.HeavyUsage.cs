using Lornetec.FileManager;

namespace Lornetec.Dms.SharePoint.FileManager;

public partial class SharePointFileProvider : IFileManagerFileProvider
{
    private bool _heavyUsageModeEnabled;

    /// <summary>
    /// This method only stores the flag in this file.
    /// </summary>
    public void SetHeavyUsageModeEnabled(bool enabled)
        => _heavyUsageModeEnabled = enabled;
}
