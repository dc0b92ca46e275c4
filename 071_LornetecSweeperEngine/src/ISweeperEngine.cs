using System.Collections.Generic;
using System.IO;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine;

//
// Entrypoint for using the sweeper. There are broadly 3 ways to interact with the engine:
//
//  - CheckAccess - used to determine if the sweeper can access each file. If a password is required, this can be
//                  supplied programmatically via the resolver parameter.
//
//  - Scan - report the private information that would be removed if Clean is called
//
//  - Clean - sanitize the document and report what was done
//
public interface ISweeperEngine
{
    /// <summary>
    /// These are the extensions the engine accepts. Other files are expected to surface as issues
    /// rather than be processed.
    /// </summary>
    IReadOnlyCollection<FileExtension> SupportedExtensions { get; }

    /// <summary>
    /// Check the document can be opened, using <paramref name="resolver"/> for any password it needs.
    /// </summary>
    IEnumerable<Reports.IssueItem> CheckAccess(
        FilePath path,
        Policies.PasswordResolver resolver);

    /// <summary>
    /// Check the document can be opened. If a password will be required, the issues say so.
    /// </summary>
    IEnumerable<Reports.IssueItem> CheckAccess(FilePath path);

    /// <summary>
    /// Identify private information within the supplied document
    /// <param name="path">File to inspect.</param>
    /// </summary>
    Reports.ScanReport Scan(FilePath path);

    /// <summary>
    /// Identify private information within the supplied document
    /// <param name="config">Config to inspect with. Drives the scan.</param>
    /// <param name="path">File to inspect.</param>
    /// </summary>
    Reports.ScanReport Scan(Policies.Config config, FilePath path);

    /// <summary>
    /// Identify private information within the supplied stream.
    /// <param name="config">Config to inspect with. Drives the scan.</param>
    /// <param name="path">File to inspect.</param>
    /// <param name="source">The file contents.</param>
    /// </summary>
    Reports.ScanReport Scan(Policies.Config config, FilePath path, Stream source);

    /// <summary>
    /// Perform the action requested on the document in the Config / <paramref name="path" />
    /// </summary>
    /// <param name="config">Config to clean with.</param>
    /// <param name="path">File to clean.</param>
    /// <param name="source">The file contents.</param>
    (Stream sanitized, Reports.CleaningReport report) Clean(
        Policies.Config config, FilePath path, Stream source);

    /// <summary>
    /// Perform the action requested on the document in the Config / <paramref name="path" />
    /// </summary>
    /// <param name="config">Config to clean with.</param>
    /// <param name="path">File to clean.</param>
    (Stream sanitized, Reports.CleaningReport report) Clean(
        Policies.Config config, FilePath path);
}

/// <summary>
/// Converts a document to PDF.
/// </summary>
public interface IDocumentToPdfConverter
{
    /// <summary>Whether <paramref name="ext"/> can be converted.</summary>
    bool IsSupported(FileExtension ext);

    /// <summary>
    /// Renders <paramref name="source"/> to PDF.
    /// </summary>
    /// <param name="ext">The file's extension.</param>
    /// <param name="source">The file to convert.</param>
    /// <param name="password">A password for an encrypted file, or <c>null</c> if it is not encrypted.</param>
    Stream Convert(FileExtension ext, Stream source, string? password = null);
}
