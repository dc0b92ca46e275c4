using System.Collections.Generic;
using System.IO;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine.Cleaners;

//
// The engine holds one Cleaner per extension (ie there is a Cleaner for
// Word (Docx), Excel (Xlsx), Powerpoint (Pptx), etc) and one for all PDFs.
// A separate one for Images (ie .PNG files)
//
// This interface simplifies the rest of the code.
//
internal interface IDispatchingCleaner
{
    /// <summary>
    /// This is the union of extensions handled by the per-format cleaners.
    /// </summary>
    IReadOnlyCollection<FileExtension> SupportedExtensions { get; }

    /// <summary>
    /// Use this to check the files can be access first. This ensures the passwords (if any) are entered before starting
    /// the expensive parts of the Cleaning/Scanning
    /// </summary>
    IEnumerable<IssueItem> CheckAccess(IPasswordResolver passwords, ResourceNode path, Stream stream, FileExtension extension);

    /// <summary>
    /// Identify private information within the supplied document. The <paramref name="extension"/>
    /// is the file's contents-detected extension (resolved by the caller) and picks the cleaner.
    /// </summary>
    void Scan(
        Config config,
        ScanReportBuilder report,
        ResourceNode path,
        Stream stream,
        FileExtension extension);

    /// <summary>
    /// Remove private information within the supplied document. The <paramref name="extension"/>
    /// is the file's contents-detected extension (resolved by the caller) and picks the cleaner.
    /// </summary>
    Stream Clean(
        Config config,
        CleaningReportBuilder report,
        ResourceNode path,
        Stream source,
        FileExtension extension);
}
