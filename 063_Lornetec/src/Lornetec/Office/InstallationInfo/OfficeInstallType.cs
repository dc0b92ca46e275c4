namespace Lornetec.Office.InstallationInfo;

/// <summary>
///     Specifies the type of Microsoft Office installation.
/// </summary>
public enum OfficeInstallType
{
    /// <summary>
    ///     Specifies the Click-to-Run distribution of Microsoft Office.
    /// </summary>
    C2R,

    /// <summary>
    ///     Specifies the MSI installation of Microsoft Office.
    /// </summary>
    MSI
}
