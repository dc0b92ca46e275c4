/*
 * Launches the Spreadsheet Compare tool on two workbook paths, picking a launch route from the
 * Office installation type. RunSpreadsheetCompare reads the installation info once through a Lazy,
 * rejects versions below major 15, then branches: Click-to-Run installs start the tool through
 * AppVLP.exe, MSI installs start it directly. Both routes write the two paths into a temporary
 * argument file and pass that file's path as the argument. The executable is found under a
 * directory from GetVfsPath, and each lookup throws SpreadSheetCompareNotFoundException when a
 * file is missing.
 */
using System;
using System.Diagnostics;
using System.IO;
using Lornetec.ExceptionHandling;
using Lornetec.Office.InstallationInfo;
using Lornetec.Office.OpenDocuments;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Microsoft.Win32;

namespace Lornetec.Office.Excel;

/// <summary>
///     Can start and run a Spreadsheet Compare process, when installed with Microsoft Office.
/// </summary>
/// <remarks>
///     The Spreadsheet Compare executable is not a standard COM application, so we cannot easily leverage our existing
///     interop code. Because of this, I've put together this quick class with two mutually-exclusive paths.
/// </remarks>
public sealed class SpreadsheetCompare : ISpreadsheetCompare
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(SpreadsheetCompare));

    /// <summary>
    /// Filled on first use of Value; a factory that throws is cached by Lazy, so later calls
    /// rethrow the same exception.
    /// </summary>
    private readonly Lazy<IOfficeInstallationInfo> _officeInstallation;
    private readonly ITempFileFactory _tempFileFactory;

    /// <summary>
    ///     Initializes a new SpreadsheetCompare with an installation finder of some kind.
    /// </summary>
    /// <param name="officeInstallationFinder">Wherever the office installation info comes from.</param>
    public SpreadsheetCompare(
        IOfficeInstallationFinder officeInstallationFinder,
        UsedTempFilesSink usedTempFilesSink,
        ITempFileFactory tempFileFactory)
    {
        _tempFileFactory = tempFileFactory;

        // Deferred so the finder does not run until a comparison is actually requested.
        _officeInstallation = new Lazy<IOfficeInstallationInfo>(() => officeInstallationFinder.GetInstallationInfo());
    }

    /// <summary>
    ///     Executes SSC with the provided files, always opening in comparison mode.
    /// </summary>
    /// <param name="fileLeft">Filename for the left file.</param>
    /// <param name="fileRight">Filename for the right file.</param>
    public void RunSpreadsheetCompare(string fileLeft, string fileRight)
    {
        var installationInfo = _officeInstallation.Value;

        // Runs outside the try below, so a too-old version reaches the caller as
        // SpreadSheetCompareNotFoundException rather than being wrapped.
        EnsureVersionAvailable(installationInfo);

        // Missing executables, path errors and Process.Start failures are all reported through
        // ExceptionsPubSub and rethrown as SpreadSheetCompareLaunchException, with the original
        // exception text as its second argument.
        try
        {
            switch (installationInfo)
            {
                case C2ROfficeInstallationInfo c2RInfo:
                {
                    RunSingleInstancedSpreadsheetCompare(c2RInfo, fileLeft, fileRight);
                    break;
                }

                case MsiOfficeInstallationInfo msiInfo:
                {
                    RunStandardSpreadsheetCompare(msiInfo, fileLeft, fileRight);
                    break;
                }
            }
        }
        catch (Exception e)
        {
            ExceptionsPubSub.Instance.RequestHandling(e, LogLevel.Error);
            throw new SpreadSheetCompareLaunchException(
                "Unable to start the Spreadsheet Compare application. Please contact support@vendor.example for assistance.",
                e.ToString());
        }
    }

    private void RunSingleInstancedSpreadsheetCompare(C2ROfficeInstallationInfo c2RInfo, string fileLeft,
        string fileRight)
    {
        // AppVLP is looked up before the tool itself, so a missing AppVLP.exe is reported first.
        var appVlpExe = GetAppVlpPath(c2RInfo);
        var sscExe = GetSpreadSheetComparePath(c2RInfo);
        var tmpArgFile = GetTmpArgFile(fileLeft, fileRight);

        // AppVLP receives the tool's path as its first argument, followed by the argument file,
        // each passed through Enquote.
        var procArgs = sscExe.Enquote() + " " + tmpArgFile.Enquote();

        Process.Start(appVlpExe, procArgs);
    }

    private void RunStandardSpreadsheetCompare(MsiOfficeInstallationInfo msiInfo, string fileLeft, string fileRight)
    {
        var reflectedApplicationPath = GetSpreadSheetComparePath(msiInfo);
        var reflectedApplicationArgs = GetTmpArgFile(fileLeft, fileRight).Enquote();

        Process.Start(reflectedApplicationPath, reflectedApplicationArgs);
    }

    /// <summary>
    /// Writes the left path on the first line and the right path on the second; the using
    /// declaration closes the file when the method returns, before any process is started.
    /// </summary>
    private string GetTmpArgFile(string leftFile, string rightFile)
    {
        var reflectedFile = _tempFileFactory.FromFileName("SscArgs.txt");

        using var stream = File.CreateText(reflectedFile.FilePath);
        stream.WriteLine(leftFile);
        stream.WriteLine(rightFile);

        return reflectedFile.FilePath;
    }

    private static void EnsureVersionAvailable(IOfficeInstallationInfo installationInfo)
    {
        // Major 15 or later passes; for example 16.0 returns here, while 14.0 logs a warning and
        // throws.
        if (installationInfo.Version.Major >= 15)
        {
            return;
        }

        const string reason = "Spreadsheet Compare is not available prior to Office 2013";

        Logger.Warn(reason + ".");
        throw new SpreadSheetCompareNotFoundException(reason, reason);
    }

    private static string GetAppVlpPath(C2ROfficeInstallationInfo c2RInfo)
    {
        // Takes the parent of InstallPath and adds "client"; for InstallPath "A\root\Office16"
        // this gives "A\root\client\AppVLP.exe".
        var appVlpLocation = Path.Combine(Path.GetDirectoryName(c2RInfo.InstallPath)!, @"client", "AppVLP.exe");

        if (File.Exists(appVlpLocation))
        {
            return appVlpLocation;
        }

        Logger.Warn("AppVLP not found in expected location: " + appVlpLocation);

        const string reason = "AppVLP not found in expected location";
        throw new SpreadSheetCompareNotFoundException(reason, reason);
    }

    private static string GetSpreadSheetComparePath(IOfficeInstallationInfo installationInfo)
    {
        // The tool is expected in a "DCF" subfolder of the directory returned by GetVfsPath.
        var sscLocation = Path.Combine(GetVfsPath(installationInfo), @"DCF\SPREADSHEETCOMPARE.EXE");
        if (File.Exists(sscLocation))
        {
            return sscLocation;
        }

        Logger.Warn("Spreadsheet Compare not found in expected location: " + sscLocation);

        const string reason = "Spreadsheet Compare not found in expected location";
        throw new SpreadSheetCompareNotFoundException(reason, reason);
    }

    /// <summary>
    /// The x86 check comes first, so any x86 installation uses InstallPath unchanged whatever its
    /// type; other architectures branch on the concrete installation class.
    /// </summary>
    private static string GetVfsPath(IOfficeInstallationInfo installationInfo) =>
        installationInfo switch
        {
            var _ when installationInfo.InstallArch == OfficeInstallArch.x86 => installationInfo.InstallPath,
            C2ROfficeInstallationInfo c2RInstallation => GetC2RVfsPath(c2RInstallation),
            MsiOfficeInstallationInfo msiInstallation => GetMsiVfsPath(msiInstallation),
            var _ => throw new SpreadSheetCompareLaunchException("Could not locate office installation.")
        };

    private static string GetC2RVfsPath(C2ROfficeInstallationInfo c2RInstallation)
    {
        // For InstallPath "A\root\Office16", the last segment "Office16" is kept and the result is
        // "A\root\VFS\ProgramFilesX86\Microsoft Office\Office16".
        var installRoot = Path.GetDirectoryName(c2RInstallation.InstallPath) ??
                          throw new InvalidOperationException("InstallPath has no parent directory: " +
                                                              c2RInstallation.InstallPath);
        var installVersion = Path.GetFileName(c2RInstallation.InstallPath);
        return Path.Combine(installRoot, "VFS", "ProgramFilesX86", "Microsoft Office", installVersion);
    }

    private static string GetMsiVfsPath(MsiOfficeInstallationInfo legacyInstallation)
    {
        var programFiles = Environment.GetEnvironmentVariable("ProgramFiles");
        var programFilesX86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
        // Substitutes the ProgramFiles folder with the ProgramFiles(x86) folder inside
        // InstallPath; if ProgramFiles is unset, string.Replace throws ArgumentNullException,
        // which RunSpreadsheetCompare wraps.
        return legacyInstallation.InstallPath.Replace(programFiles, programFilesX86);
    }
}
