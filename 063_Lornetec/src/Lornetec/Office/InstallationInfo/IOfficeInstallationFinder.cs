namespace Lornetec.Office.InstallationInfo;

/// <summary>
///     Defines a type that resolves installation info about Microsoft Office.
/// </summary>
public interface IOfficeInstallationFinder
{
    /// <summary>
    ///     Gets installation info about Microsoft Office installed on machine.
    /// </summary>
    IOfficeInstallationInfo GetInstallationInfo();
}
