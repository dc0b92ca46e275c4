using System.Collections.Generic;
using System.IO;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners;

//
// The engine holds one Cleaner per kind of document.
// This interface simplifies the rest of the code.
//
internal interface ICleaner
{
    /// <summary>
    /// Use this to check the files can be access first. This ensures the passwords (if any) are entered before starting
    /// the expensive parts of the Cleaning/Scanning
    /// </summary>
    IEnumerable<IssueItem> CheckAccess(IPasswordResolver passwords, ResourceNode path, Stream stream);

    /// <summary>
    /// This returns the redactions within the document
    /// </summary>
    void Scan(Config config, ScanReportBuilder report, ResourceNode path, Stream stream);

    /// <summary>
    /// This strips out the redactions and add a new cleaning report.
    /// </summary>
    Stream Clean(Config config, CleaningReportBuilder report, ResourceNode path, Stream source);
}

/// <summary>
/// Returns true and sets decrypted when the password opens the source. Any problems are added to
/// issues.
/// </summary>
internal delegate bool DecryptFallback(Stream source, string password, List<Issue> issues, out Stream decrypted);
