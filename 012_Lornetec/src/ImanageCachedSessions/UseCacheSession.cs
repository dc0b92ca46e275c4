namespace ImanageCachedSessions;

using System;
using System.Diagnostics;

using iManage.Work.Tools.Host;

using ImanageSessions;

/// <summary>
/// A session bound to an iwSessionCache process; disposing it disposes the session and closes the
/// process handle.
/// </summary>
internal sealed class UseCacheSession : ImanageSession, IDisposable
{
    private readonly Process _cacheProcess;

    public UseCacheSession(IWHostSession2 handle, Process cacheProcess)
        : base(handle) => this._cacheProcess = cacheProcess;

    void IDisposable.Dispose()
    {
        this.Dispose();
        this._cacheProcess?.Close();
    }
}
