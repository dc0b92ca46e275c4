using System;

namespace Lornetec.Office.InstallationInfo;

/// <summary>
///     Contains the install information for Microsoft Office.
/// </summary>
public interface IOfficeInstallationInfo
{
    /// <summary>
    ///     Gets a value that indicates whether installation info was successfully retrieved.
    /// </summary>
    bool Available { get; }

    /// <summary>
    ///     Gets the product name of Microsoft Office installed.
    /// </summary>
    string ProductName { get; }

    /// <summary>
    ///     Gets the version of Microsoft Word installed.
    /// </summary>
    Version Version { get; }

    /// <summary>
    ///     Gets the path to the installation root. This is either the path to winword.exe for Click-to-Run installs, or the
    ///     path to the directory where winword.exe lives for Installer or Squirrel installs.
    /// </summary>
    string InstallPath { get; }

    /// <summary>
    ///     Gets the architecture used by Microsoft Office installed.
    /// </summary>
    OfficeInstallArch InstallArch { get; }

    /// <summary>
    ///     Gets the type of installation for Microsoft Office.
    /// </summary>
    OfficeInstallType InstallType { get; }
}
