/*
 * Concatenates the pages of several PDFs into one new PDF in a working directory and returns its
 * path. Pages are appended in array order. An empty array still saves a PDF with no pages.
 */
using Lornetec.PDF.Qpdf;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.ExportComparisonAsPdf;

public class MergePdfService(ITempFileFactory tempFileFactory)
{
    private readonly ITempFileFactory _tempFileFactory = tempFileFactory;

    public string MergeDocuments(FilePath[] documentPaths, FileName outputFileName, Directory? workingDir = null)
    {
        Assert.That(outputFileName.Extension is FileExtension.Pdf);

        workingDir ??= _tempFileFactory.GetNewTempDirectory().EnsureWritable();

        // Keep the output path within the Windows 260-character (MAX_PATH) limit by trimming
        // the output file name when the working directory makes the path too long.
        const int maxPath = 260;

        var outPath = workingDir / outputFileName;
        if (outPath.Length > maxPath)
        {
            // The one extra character allows for the path separator. For example, a 200-character
            // directory leaves 260 − 201 = 59 characters for the trimmed file name.
            var excessChars = workingDir.ToString().Length + 1;
            var trimmedOutName = outputFileName.TrimToLength(maxPath - excessChars);
            outPath = workingDir / trimmedOutName;
        }

        using var outDoc = QPdfDoc.CreateEmpty();
        // Sources are kept in this collection, not disposed each iteration, so all stay open until
        // after Save. They are disposed together when the method returns.
        using var srcDocs = new DisposableCollection<QPdfDoc>();

        foreach (var path in documentPaths)
        {
            var src = QPdfDoc.Load(path);

            srcDocs.Add(src);

            outDoc.AppendPagesFrom(src);
        }

        outDoc.Save(outPath);

        return (string)outPath;
    }
}
