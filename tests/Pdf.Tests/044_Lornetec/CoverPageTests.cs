using System;
using System.Linq;
using Autofac;
using Lornetec.ExportComparisonAsPdf;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.Files;
using UglyToad.PdfPig;
using Xunit;

namespace Lornetec.Pdf.Tests;

/// <summary>
/// The cover page of the side-by-side export, made from the embedded cover template the way the
/// export asks for it: the generator resolved from 044's module with a session temp-file factory
/// (as the runner's request scope registers it) and no working directory.
/// </summary>
public class CoverPageTests : IDisposable
{
    private readonly string _sessionId = "cover-" + Guid.NewGuid().ToString("N");

    public void Dispose()
    {
        var sessionDir = (string)TempFileFactory.GetTempDirectory(_sessionId);
        if (System.IO.Directory.Exists(sessionDir))
            System.IO.Directory.Delete(sessionDir, true);
    }

    [Fact]
    public void CoverPageNamesBothDocumentsInPlaceOfTheTemplateText()
    {
        using var container = new IocContainer();
        container.Builder.RegisterInstance(TempFileFactory.ForSession(_sessionId)).As<ITempFileFactory>();
        container.LoadAndStart(new ExportComparisonAsPdfModule());

        var cover = container.Get<ICoverPageGenerator>().GenerateCoverPage(
            FileName.Create("contract-v1", FileExtension.Docx), FileName.Create("contract-v2", FileExtension.Docx));

        using var document = PdfDocument.Open(cover);
        var text = string.Concat(document.GetPages().Select(p => p.Text));
        Assert.Equal(1, document.NumberOfPages);
        Assert.Contains("contract-v1.docx", text);
        Assert.Contains("contract-v2.docx", text);
        Assert.DoesNotContain("Original document", text);
        Assert.DoesNotContain("Modified document", text);
    }
}
