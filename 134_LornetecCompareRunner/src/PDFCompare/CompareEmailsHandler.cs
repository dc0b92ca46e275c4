/*
 * Handles a compare request in two steps: DocxComparer compares the left and right files into a
 * revision document, then RevisionToHtmlConverter renders that document as HTML in a temporary
 * file. The response carries only the HTML file's path.
 */
namespace Lornetec.CompareRunner.PDFCompare;

using log4net;
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.Compare;
using Lornetec.Docx.Redline.Html;
using Lornetec.Utilities.NetStandard.Files;
using System.Reflection;

public class CompareEmailsHandler
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

    private readonly DocxComparer _docxComparer;
    private readonly ITempFileFactory _tempFileFactory;

    public CompareEmailsHandler(DocxComparer docxComparer, ITempFileFactory tempFileFactory)
    {
        _docxComparer = docxComparer;
        _tempFileFactory = tempFileFactory;
    }

    public CompareEmailsResponse Handle(CompareEmailsRequest req)
    {
        // Must run first, since the conversion below reads the revision document this produces.
        var result = _docxComparer.Compare(req.LeftPath, req.RightPath);

        var tmpFile = _tempFileFactory.FromFileName("redline.html");

        // Falls back to the default redline settings when the request carries none.
        RevisionToHtmlConverter.ConvertToHtml(result.RevisionDocxFilePath, tmpFile.FilePath, req.RedlineSettings ?? Lornetec.Docx.Common.Settings.RedlineSettings.Default);
        
        return new CompareEmailsResponse(req)
        {
            RevisionHtmlFilePath = tmpFile.FilePath
        };
    }
}
