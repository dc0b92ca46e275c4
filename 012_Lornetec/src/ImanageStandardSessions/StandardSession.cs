namespace ImanageStandardSessions;

using iManage.Work.Tools.Host;

using ImanageSessions;

/// <summary>
/// A session that talks to the server directly, without the iwSessionCache process.
/// </summary>
internal sealed class StandardSession : ImanageSession
{
    public StandardSession(IWHostSession2 handle)
        : base(handle) { }
}
