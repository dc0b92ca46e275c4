/*
 * Holds a continue flag and an apply-to-remaining flag; Stop sets both false.
 */
namespace Lornetec.Sweeper.Types.Dms
{
    public readonly record struct NetDocsBulkContinueDecision(bool ContinueWithRemaining, bool ApplyToRemaining)
    {
        public static readonly NetDocsBulkContinueDecision Stop = new(false, false);
    }
}
