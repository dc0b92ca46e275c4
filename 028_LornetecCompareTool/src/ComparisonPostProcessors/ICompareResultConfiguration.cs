using Lornetec.CompareTool.CompareSelector;
using ElraVan.WebHost.ComparisonViewer;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonPostProcessors;

/// <summary>
/// What a processed comparison hands on: an exported file, or the temp files and configuration the
/// viewer opens.
/// </summary>
public interface ICompareResultConfiguration;

/// <summary>
/// Result that is only a file path, with no viewer configuration or temp file set attached.
/// </summary>
public record DirectCompareResultConfiguration(FilePath ResultFilePath) : ICompareResultConfiguration;

public record CompareResultConfiguration(CompareWindowTempFilesSetBase ComparisonTempFilesSet, ComparisonViewerConfig Config) : ICompareResultConfiguration;
