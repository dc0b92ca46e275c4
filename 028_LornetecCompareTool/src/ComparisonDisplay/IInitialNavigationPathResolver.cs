namespace Lornetec.CompareTool.ComparisonDisplay;

/// <summary>
/// Chooses the folder a save or export dialog opens in for a comparison.
/// </summary>
public interface IInitialNavigationPathResolver
{
    string ResolveInitialDirectory(PreprocessedComparisonContext preprocessedComparisonContext);
}
