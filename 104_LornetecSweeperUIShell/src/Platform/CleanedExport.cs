using Lornetec.Licensing;
using Lornetec.Licensing.Validation;
using Lornetec.Settings.Policy;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI.Shell.Platform
{
    /// <summary>
    /// Shape of a cleaned artefact: name, full source path, profile GUID.
    /// Same shape across every platform.
    /// </summary>
    public readonly record struct CleanedExport(string ExportName, FilePath Source, string ProfileId);
}
