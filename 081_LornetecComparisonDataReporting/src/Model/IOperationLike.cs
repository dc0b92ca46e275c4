
/*
 * Declares a contract that exposes an operation's kind name and its report token id.
 */
namespace Lornetec.ComparisonData.Reporting.Model
{
    public interface IOperationLike
    {
        string Kind { get; }
        ReportTokenId TokenId { get; }
    }
}
