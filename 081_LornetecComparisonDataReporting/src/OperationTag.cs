/*
 * Holds a tag's Id, Label and Color; only Id starts non-null.
 */
namespace Lornetec.ComparisonData.Reporting;

public sealed class OperationTag
{
    public string Id { get; set; } = string.Empty;

    public string Label { get; set; }

    public string Color { get; set; }
}
