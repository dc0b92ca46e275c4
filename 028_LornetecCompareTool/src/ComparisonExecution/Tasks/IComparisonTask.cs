/*
 * Identifies a comparison task by its step; the generic form also yields a typed ResponseBase
 * result.
 */
using Lornetec.DesktopCommunicationUtils.Messages;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

public interface IComparisonTask
{
    public ComparisonStep Name { get; }
}

public interface IComparisonTask<T> : IComparisonTask where T : ResponseBase
{
    Task<T> ToTask();
}
