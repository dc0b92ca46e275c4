using System;
using System.Threading;

namespace Lornetec.Docx.Common;

/// <summary>
/// One live Office application instance driven over COM interop by <c>OfficeInteropApiBase</c>: it
/// re-saves a file without its password, or exports it to PDF. Disposing it releases (or quits) the
/// Office instance.
/// </summary>
internal interface IOfficeInteropConverter : IDisposable
{
    /// <summary>
    /// Opens <paramref name="originalFilePath"/> (with <paramref name="password"/> when given) and saves a
    /// copy without a password to <paramref name="outputFilePath"/>.
    /// </summary>
    void Validate(string originalFilePath, string outputFilePath, string password, CancellationToken? cancellationToken = null);

    /// <summary>
    /// Exports <paramref name="originalFilePath"/> to PDF at <paramref name="outputPdfFilePath"/>.
    /// </summary>
    void ConvertFileToPdf(string originalFilePath, string outputPdfFilePath, string password = "");
}
