/*
 * A disposable handle whose CancellationToken lets callers watch for the end of a login wait.
 */
using System;
using System.Threading;

namespace Lornetec.Dms.Imanage.Auth {
    public interface IImanageLoginWaitHandle : IDisposable {
        CancellationToken CancellationToken { get; }
    }
}
