/*
 * Declares the contract of a format cleaner: it names the extensions it handles, then checks
 * access to, scans or cleans an open stream for a resource node.
 */
using System.Collections.Generic;
using System.IO;
using Lornetec.Docx.Processor;
using Lornetec.Sweeper.Engine.Cleaners.Docx;
using Lornetec.Sweeper.Engine.Cleaners.Pdf;
using Lornetec.Sweeper.Engine.Cleaners.Pptx;
using Lornetec.Sweeper.Engine.Cleaners.Xlsx;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Files;
using DocumentFormat.OpenXml.Packaging;
using UglyToad.PdfPig;

namespace Lornetec.Sweeper.Engine.Cleaners
{
    internal interface IDispatchingCleaner
    {
        IReadOnlyCollection<FileExtension> SupportedExtensions { get; }
        /// <summary>
        /// Returns access problems as IssueItem values, with the resolver supplying passwords for
        /// each resource path.
        /// </summary>
        IEnumerable<IssueItem> CheckAccess(IPasswordResolver passwords, ResourceNode path, Stream stream, FileExtension extension);
        void Scan(Config config, ScanReportBuilder report, ResourceNode path, Stream stream, FileExtension extension);
        Stream Clean(Config config, CleaningReportBuilder report, ResourceNode path, Stream source, FileExtension extension);
    }

    public interface IOoxmlDecryptFallback
    {
        /// <summary>
        /// True when decrypted has been set; any issues go into the list the caller passes in.
        /// </summary>
        bool TryDecrypt(Stream source, string password, List<Issue> issues, out Stream? decrypted);
    }
}
