/*
 * Exposes start-up flags as read-only properties: two boolean switches, the task runner type and
 * the Word interop instance policy.
 */
using Lornetec.Office.Word;

namespace Lornetec.CompareRunner;

public interface ICompareRunnerStartFlagsProvider
{
    bool HeaderFooterEnabled { get; }
    bool SbsDetectMovesEnabled { get; }
    TaskRunnerType RunnerType { get; }
    WordInteropInstancePolicy WordInteropInstancePolicy { get; }
}
