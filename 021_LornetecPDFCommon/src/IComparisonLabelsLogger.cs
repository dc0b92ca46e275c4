/*
 * A contract for recording a text label against a comparison id.
 */
namespace Lornetec.PDF.Common;

public interface IComparisonLabelsLogger
{
    void LogComparisonLabel(string comparisonId, string label);
}
