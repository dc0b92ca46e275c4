/*
 * A remembered comparison holds both file paths, the OCR mode, the output choice and when it ran.
 * UiLabel joins the two file names, the OCR mode and the output into one display line.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Recent;

public record RecentComparison
{
    public required FilePath FilePathLeft { get; init; }

    public required FilePath FilePathRight { get; init; }

    public required OcrUiOption OcrMode { get; init; }

    public required ComparisonOutputDto ComparisonOutput { get; init; }

    public required DateTime Timestamp { get; init; }
    
    public string UiLabel => $"{FilePathLeft.Name} vs {FilePathRight.Name}, {OcrMode}, {ComparisonOutput}";
    
    public RecentComparison()
    {
    }
}
