/*
 * ComparisonFactory gets thirteen builder delegates, one per comparison kind. Each delegate only
 * writes its own name into _chosen and returns null, so after BuildComparison the recorded name
 * shows which comparison the factory chose. Build copies the default launch settings with the
 * output type, follow-up action and bulk flag replaced, and wraps two local paths in a
 * preprocessed context. It then calls the factory and returns the recorded name. The facts pin the
 * redline choice order (file kind, then bulk, then action) and the fixed choice for every other
 * output.
 */
using Lornetec.CompareRunner;
using ComparisonLaunchSettings = Lornetec.CompareTool.ComparisonLaunchSettings;
using Lornetec.CompareTool;
using Lornetec.CompareTool.ComparisonExecution;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.Dms;
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Desktop.Tests;

/// <summary>
/// Which comparison the desktop builds for an output type, the file kinds and the bulk / follow-up
/// settings; each factory only records that it was chosen.
/// </summary>
public class ComparisonFactoryTests
{
    /// <summary>
    /// Written by whichever delegate the factory called last; Build reads it straight after
    /// BuildComparison returns.
    /// </summary>
    private string _chosen = "";

    /// <summary>
    /// The lambdas are passed by position, so their order must follow the constructor's parameter
    /// order. Each one ignores its (context, token) arguments and records a fixed name, so two
    /// swapped lambdas would make every assertion report the wrong comparison.
    /// </summary>
    private ComparisonFactory Factory() => new(
        (c, t) => Chosen<SideBySidePdfComparison>("SideBySidePdf"),
        (c, t) => Chosen<DocxRevisionExportComparison>("DocxRevisionExport"),
        (c, t) => Chosen<DocxRedlineExportComparison>("DocxRedlineExport"),
        (c, t) => Chosen<DocxRedlinePdfExportComparison>("DocxRedlinePdfExport"),
        (c, t) => Chosen<DocxRedlineComparison>("DocxRedline"),
        (c, t) => Chosen<DocxRedlineBulkComparison>("DocxRedlineBulk"),
        (c, t) => Chosen<DocxDeparturesTableComparison>("DocxDeparturesTable"),
        (c, t) => Chosen<DocxRedlineChangedPagesComparison>("DocxRedlineChangedPages"),
        (c, t) => Chosen<XlsxRedlineExportComparison>("XlsxRedlineExport"),
        (c, t) => Chosen<XlsxRedlineComparison>("XlsxRedline"),
        (c, t) => Chosen<PptxRedlineExportComparison>("PptxRedlineExport"),
        (c, t) => Chosen<PptxRedlineComparison>("PptxRedline"),
        (c, t) => Chosen<NativeOfficeComparison>("NativeOffice"));

    /// <summary>
    /// Generic only so one helper can satisfy each delegate's return type. It returns null! because
    /// the tests read the recorded name and never use the comparison object.
    /// </summary>
    private T Chosen<T>(string name) where T : class
    {
        _chosen = name;
        return null!;
    }

    /// <summary>
    /// The file kind comes from the two paths' extensions. For example, Build(Redline, "/d/a.xlsx",
    /// "/d/b.xlsx") reaches the Excel delegate and returns "XlsxRedline". The action defaults to
    /// ExporterId.None and bulk to false, so plain calls test the choice with no follow-up.
    /// </summary>
    private string Build(ComparisonOutput output, string left, string right, ExporterId action = ExporterId.None, bool bulk = false)
    {
        var defaults = ComparisonLaunchSettings.Default();
        // Nested `with`: the descriptor record is copied with ComparisonType and Action replaced,
        // and the settings record is copied with that descriptor and BulkCompare. Every other
        // default stays as it was.
        var settings = defaults with { Descriptor = defaults.Descriptor with { ComparisonType = output, Action = action }, BulkCompare = bulk };
        var context = new PreprocessedComparisonContext(
            new ValidatedFileWithMetadata(new FilePath(left), []), new LocalInputFile(left),
            new ValidatedFileWithMetadata(new FilePath(right), []), new LocalInputFile(right),
            settings);
        // The comparison this returns is the delegate's null and is dropped; only the side effect
        // on _chosen is checked.
        Factory().BuildComparison(context, CancellationToken.None);
        return _chosen;
    }

    [Fact]
    public void Redline_picks_by_file_kind_then_bulk_then_follow_up_action()
    {
        Assert.Equal("DocxRedline", Build(ComparisonOutput.Redline, "/d/a.docx", "/d/b.docx"));
        Assert.Equal("XlsxRedline", Build(ComparisonOutput.Redline, "/d/a.xlsx", "/d/b.xlsx"));
        // With two PowerPoint files, the Save follow-up action switches the choice to the export
        // variant.
        Assert.Equal("PptxRedlineExport", Build(ComparisonOutput.Redline, "/d/a.pptx", "/d/b.pptx", ExporterId.Save));
        // one workbook against a Word file is no Excel comparison
        Assert.Equal("DocxRedline", Build(ComparisonOutput.Redline, "/d/a.xlsx", "/d/b.docx"));
        // bulk is checked before the follow-up action
        Assert.Equal("DocxRedlineBulk", Build(ComparisonOutput.Redline, "/d/a.docx", "/d/b.docx", ExporterId.Save, bulk: true));
        // This is the same Word pair and Save action as the bulk case just above, but without
        // bulk, and it picks the PDF export variant. Together the two cases show that bulk is
        // checked first.
        Assert.Equal("DocxRedlinePdfExport", Build(ComparisonOutput.Redline, "/d/a.docx", "/d/b.docx", ExporterId.Save));
    }

    [Fact]
    public void Other_outputs_take_their_own_comparison_whatever_the_files()
    {
        // The Lornetec output goes to the side-by-side PDF even with spreadsheets, a Save action
        // and bulk all set.
        Assert.Equal("SideBySidePdf", Build(ComparisonOutput.Lornetec, "/d/a.xlsx", "/d/b.xlsx", ExporterId.Save, bulk: true));
        Assert.Equal("DocxRevisionExport", Build(ComparisonOutput.TrackChangesWord, "/d/a.docx", "/d/b.docx"));
        // Text-only output with bulk set takes the Word bulk redline even for two PDFs.
        Assert.Equal("DocxRedlineBulk", Build(ComparisonOutput.TextOnly, "/d/a.pdf", "/d/b.pdf", bulk: true));
        Assert.Equal("DocxRedlineChangedPages", Build(ComparisonOutput.ChangedPages, "/d/a.docx", "/d/b.docx"));
        // An output value outside the enum makes BuildComparison throw ArgumentOutOfRangeException
        // instead of falling back to some comparison.
        Assert.Throws<ArgumentOutOfRangeException>(() => Build((ComparisonOutput)99, "/d/a.docx", "/d/b.docx"));
    }
}
