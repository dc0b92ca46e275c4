/*
 * Runner kinds with fixed values, plus a separate option enum without an Orleans choice.
 */
namespace Lornetec.CompareRunner;

public enum TaskRunnerType
{
    WorkerProcess = 0,
    WorkerThread = 1,
    Orleans = 2,
}

public enum TaskRunnerTypeOption
{
    Default,
    Process,
    Thread,
}
