#nullable enable

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// The licence name shown for Excel comparisons, if any.
/// </summary>
public interface IExcelComparisonLicenseNameProvider
{
    string? Value { get; }
}
