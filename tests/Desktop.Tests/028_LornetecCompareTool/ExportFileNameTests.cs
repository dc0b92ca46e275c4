/*
 * The static OutputFilenamePatternReader is replaced to fix the naming pattern. A context is built
 * from two local paths and each resolver's name is compared as a string. Dispose restores the
 * reader after each fact, so the static swap does not carry into other tests.
 */
using Lornetec.CompareTool;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.Dms.Local;
using Xunit;

namespace Lornetec.Desktop.Tests;

/// <summary>
/// The names the desktop gives exported results, from the configured pattern and the two inputs.
/// </summary>
public sealed class ExportFileNameTests : IDisposable
{
    private static ComparisonContext Context(string left, string right) =>
        new(new LocalInputFile(left), new LocalInputFile(right), ComparisonLaunchSettings.Default());

    /// <summary>
    /// xUnit calls Dispose on the test instance after each fact, which puts the default pattern
    /// reader back.
    /// </summary>
    public void Dispose() => ExportFileNameExtensions.ResetOutputFilenamePatternReader();

    [Fact]
    public void Without_a_pattern_the_name_is_original_vs_modified_or_the_shared_name()
    {
        ExportFileNameExtensions.OutputFilenamePatternReader = () => "";

        // An empty pattern gives "<original> vs <modified>" from the display names, with the PDF
        // extension for the plain redline output.
        Assert.Equal("Lease v1 vs Lease v2.pdf", Context("/in/Lease v1.docx", "/in/Lease v2.docx").ResolveRedlineOutputFileName().ToString());
        // the same display name on both sides is not repeated
        Assert.Equal("Lease.xlsx", Context("/old/Lease.docx", "/new/Lease.docx").ResolveRedlineExcelOutputFileName().ToString());
    }

    [Fact]
    public void A_pattern_fills_its_tags_and_collapses_the_gaps_of_empty_ones()
    {
        ExportFileNameExtensions.OutputFilenamePatternReader = () => "{originalName} {originalVersion} {outputType}";

        // The tags fill as "Lease v1", an empty original version for a local file, and "Redline".
        // The double space left by the empty tag collapses to one, giving "Lease v1 Redline.docx".
        Assert.Equal("Lease v1 Redline.docx", Context("/in/Lease v1.docx", "/in/Lease v2.docx").ResolveRedlineDocxOutputFileName().ToString());
    }

    [Fact]
    public void A_path_limit_with_no_room_left_for_the_name_is_an_error()
    {
        ExportFileNameExtensions.OutputFilenamePatternReader = () => "";

        // With a path limit of 5 there is no room for even a shortened name, so the resolver
        // throws InvalidOperationException instead of returning a truncated or empty name.
        Assert.Throws<InvalidOperationException>(() => Context("/in/Lease v1.docx", "/in/Lease v2.docx").ResolveRedlineOutputFileName(pathLimit: 5));
    }
}
