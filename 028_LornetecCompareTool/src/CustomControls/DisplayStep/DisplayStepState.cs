/*
 * States a displayed progress step can be in, from queued to failed.
 */
namespace Lornetec.CompareTool.CustomControls.DisplayStep;

public enum DisplayStepState
{
    Queued,
    Started,
    Completed,
    Skipped,
    Failed,
    UpstreamFailed
}
