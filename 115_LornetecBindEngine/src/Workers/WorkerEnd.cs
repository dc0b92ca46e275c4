/*
 * How a worker ended: expected, suspected crash, or failure.
 */
namespace Lornetec.Bind.Engine.Workers;

internal enum WorkerEnd
{
    Expected,
    SuspectCrash,
    Failure,
}
