namespace Lornetec.TableDiff.Interfaces;

/// <summary>
/// Padding cell that stands in for a missing cell; it has no source position and its content is
/// skipped during matching.
/// </summary>
public interface IBlankCell : ICell
{
}
