namespace Lornetec.CompareTool.Configuration;

/// <summary>
/// Enterprise admin file-settings <c>output_default_strategy</c>.
/// </summary>
public enum AdminComparisonOutputStrategy
{
    /// <summary>Admin default serves only as a suggestion.</summary>
    Suggest,

    /// <summary>Admin default is enforced.</summary>
    Enforce
}
