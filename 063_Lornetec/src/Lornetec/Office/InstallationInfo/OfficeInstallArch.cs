namespace Lornetec.Office.InstallationInfo;

/// <summary>
///     Describes the architecture of Microsoft Office.
/// </summary>
public enum OfficeInstallArch
{
    /// <summary>
    ///     Specifies the x86 architecture.
    /// </summary>
    x86,

    /// <summary>
    ///     Specifies the x64 architecture.
    /// </summary>
    x64,

    /// <summary>
    ///     Specifies that the architecture is unknown.
    /// </summary>
    Unknown
}
