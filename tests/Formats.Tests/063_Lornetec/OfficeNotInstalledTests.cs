/*
 * Runs the Word, Excel and Outlook wrappers on a machine without Office and checks that each
 * reports the missing installation through its own exception or a false result. Word is given a
 * finder that reports no installation, while the Excel and Outlook tests use the machine as it is.
 * The last test checks how a COM RPC failure is wrapped.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Lornetec.Office;
using Lornetec.Office.Excel;
using Lornetec.Office.InstallationInfo;
using Lornetec.Office.Outlook;
using Lornetec.Office.Word;
using Xunit;

namespace Lornetec.Formats.Tests;

/// <summary>
/// Runs where Microsoft Office is not installed: the Office code's own "not installed" paths.
/// </summary>
public class OfficeNotInstalledTests
{
    /// <summary>What the installation finder reports on a machine without Office.</summary>
    private sealed class NotInstalled : IOfficeInstallationInfo
    {
        /// <summary>
        /// Only Available answers; every other property throws, so a test fails with
        /// InvalidOperationException if the code under test reads past Available.
        /// </summary>
        public bool Available => false;
        public string ProductName => throw new InvalidOperationException();
        public Version Version => throw new InvalidOperationException();
        public string InstallPath => throw new InvalidOperationException();
        public OfficeInstallArch InstallArch => throw new InvalidOperationException();
        public OfficeInstallType InstallType => throw new InvalidOperationException();
    }

    private sealed class NoOfficeFinder : IOfficeInstallationFinder
    {
        public IOfficeInstallationInfo GetInstallationInfo() => new NotInstalled();
    }

    [Fact]
    public void WordSettingsCannotBeChangedWithoutInstallation()
    {
        IOfficeInstallationInfo info = new NotInstalled();

        // The two messages differ: Message is for the user, TechnicalMessage names the call made
        // with no installation.
        var ex = Assert.Throws<OfficeInstallNotFoundException>(() => info.TryDisableWordConvertPdfWarning());
        Assert.Equal("Unable to find a compatible Word installation.", ex.Message);
        Assert.Equal("Called an IOfficeInstallationInfo method with no installation.", ex.TechnicalMessage);
    }

    [Fact]
    public void WordConversionFailsAsNotInstalled()
    {
        var api = new WordApi(new WordInteropPolicy(), new NoOfficeFinder());
        string output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");

        // The input file does not exist either; the call still fails as not installed, and no
        // output file is left behind.
        var ex = Assert.Throws<WordNotInstalledException>(
            () => api.ConvertFileToPdf("in.docx", output, redlineSettings: null));
        Assert.Equal(WordNotInstalledException.DefaultMessage, ex.Message);
        Assert.False(File.Exists(output));
    }

    [Fact]
    public void WordComparisonFailsAsNotInstalled()
    {
        var api = new WordApi(
            new WordInteropPolicy { InstancePolicy = WordInteropInstancePolicy.MultipleInstance },
            new NoOfficeFinder());

        Assert.Throws<WordNotInstalledException>(() => api.LaunchComparison("old.docx", "new.docx"));
    }

    [Fact]
    public void ExcelCannotBeCreated()
    {
        // No finder is passed to ExcelApi, so this test and the next depend on Excel being absent
        // from the machine.
        Assert.False(new ExcelApi().VerifyCanCreate());
    }

    [Fact]
    public void ExcelStartFailureIsAnExcelException()
    {
        var ex = Assert.Throws<ExcelException>(
            () => new ExcelApi().ConvertFileToPdf("book.xlsx", Path.Combine(Path.GetTempPath(), "book.pdf")));
        Assert.Equal("Unable to start Excel. Please check that Excel is correctly installed.", ex.FriendlyMessage);
    }

    [Fact]
    public void OutlookIsNotInstalled()
    {
        Assert.False(OutlookApplication.IsOutlookInstalled());
    }

    [Fact]
    public void WrappedComFailureKeepsItsMessageAsTechnicalMessage()
    {
        // 0x800706BA does not fit in an int, so the HRESULT is cast unchecked; the message carries
        // the same code as text.
        var com = new COMException("The RPC server is unavailable. (0x800706BA)", unchecked((int)0x800706BA));

        var ex = new RpcServerUnavailableException(com);

        Assert.Equal("The RPC server is unavailable.", ex.FriendlyMessage);
        Assert.Equal(com.Message, ex.TechnicalMessage);
        Assert.Same(com, ex.InnerException);
    }
}
