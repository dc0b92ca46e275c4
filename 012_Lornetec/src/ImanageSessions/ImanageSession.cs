/*
 * Wraps a host session handle for the IDmsSession interface, passing connection state, user email
 * and disposal straight to the handle.
 */
namespace ImanageSessions;

using System;

using DmsSessions;

using iManage.Work.Tools.Host;

internal class ImanageSession : IDmsSession, IDisposable
{
    private readonly IWHostSession2 _handle;

    public IWHostSession2 Handle => this._handle;

    public ImanageSession(IWHostSession2 handle) => this._handle = handle;

    public bool Connected => this.Handle.Connected;

    public string UserEmail => this.Handle.UserEmail;

    public void Dispose() => this.Handle.Dispose();
}
