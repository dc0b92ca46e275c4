/*
 * Handles two PDF tag-structure messages. A compatibility request opens both PDFs, analyzes each,
 * logs the findings and returns the comparison flags saying whether the structures match and which
 * side should be stripped. A strip request removes structure tags from one PDF, saves the result
 * to a new temp file and returns that path without changing the input. Both handlers call
 * EnsureInitialized on the shared analyzer before opening any PDFDoc.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.Licensing;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.PDF.Tuner;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using pdftron.PDF;
using pdftron.SDF;

namespace Lornetec.CompareRunner.PDFCompare;

public class PdfStructureRequestHandler
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(PdfStructureRequestHandler));

    private readonly PdfStructureAnalyzer _analyzer;
    private readonly ITempFileFactory _tempFileFactory;

    public PdfStructureRequestHandler(
        PdfStructureAnalyzer analyzer,
        ITempFileFactory tempFileFactory)
    {
        _analyzer = analyzer;
        _tempFileFactory = tempFileFactory;
    }

    public ResponseBase HandleCompatibilityRequest(PdfStructureCompatibilityRequest request)
    {
        Log.Debug("PdfStructureCompatibilityRequest received");
        _analyzer.EnsureInitialized();

        // Both documents are disposed when the method returns, after the response has been built
        // from the analysis.
        using var leftDoc = new PDFDoc(request.LeftPdfPath);
        using var rightDoc = new PDFDoc(request.RightPdfPath);

        var leftInfo = _analyzer.Analyze(leftDoc);
        var rightInfo = _analyzer.Analyze(rightDoc);

        // Logs both structure summaries side by side so a mismatch reported by Compare can be
        // traced back to the field that caused it.
        Log.Info($"Left PDF structure:  structTree={leftInfo.HasStructTreeRoot}, markInfo={leftInfo.HasMarkInfo}, structParents={leftInfo.StructParentsCount}, topLevel=[{string.Join(",", leftInfo.TopLevelElementTypes)}]");
        Log.Info($"Right PDF structure: structTree={rightInfo.HasStructTreeRoot}, markInfo={rightInfo.HasMarkInfo}, structParents={rightInfo.StructParentsCount}, topLevel=[{string.Join(",", rightInfo.TopLevelElementTypes)}]");

        var compatibility = _analyzer.Compare(leftInfo, rightInfo);
        Log.Info($"Structure compatibility: compatible={compatibility.AreCompatible}, stripLeft={compatibility.ShouldStripLeft}, stripRight={compatibility.ShouldStripRight}");

        // Copies only the three flags from the comparison result; the per-document analysis
        // details go to the log and are not returned.
        return new PdfStructureCompatibilityResponse(request)
        {
            AreCompatible = compatibility.AreCompatible,
            ShouldStripLeft = compatibility.ShouldStripLeft,
            ShouldStripRight = compatibility.ShouldStripRight
        };
    }

    public ResponseBase HandleStripRequest(StripPdfStructureTagsRequest request)
    {
        Log.Debug("StripPdfStructureTagsRequest received");
        _analyzer.EnsureInitialized();

        // The output name is the input's name without its extension plus "-stripped.pdf", e.g.
        // report.pdf becomes report-stripped.pdf; the temp file factory decides where it is
        // placed.
        var tempFile = _tempFileFactory.FromFileName(request.InputPdfPath.Name.WithoutExt + "-stripped.pdf");
        var outputPath = tempFile.FilePath;

        using var doc = new PDFDoc(request.InputPdfPath);
        _analyzer.StripStructureTags(doc);
        // e_remove_unused leaves out objects that are no longer referenced, so structure objects
        // detached by the strip are not written to the output.
        doc.Save(outputPath, SDFDoc.SaveOptions.e_remove_unused);

        Log.Info($"Stripped structure tags, output: {outputPath}");
        return new StripPdfStructureTagsResponse(request)
        {
            OutputPdfPath = outputPath
        };
    }
}
