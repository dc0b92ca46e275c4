/*
 * Disposable target exposing a numeric Pid and a Kill operation.
 */
namespace Lornetec.PDF.Tuner;

internal interface IChildProcessTarget : IDisposable
{
    uint Pid { get; }
    void Kill();
}
