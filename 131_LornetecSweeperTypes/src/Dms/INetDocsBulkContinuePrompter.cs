/*
 * Given a file name and the saved and remaining counts, returns a continue decision.
 */
namespace Lornetec.Sweeper.Types.Dms
{
    public interface INetDocsBulkContinuePrompter
    {
        NetDocsBulkContinueDecision Prompt(string fileName, int savedCount, int remainingCount);
    }
}
