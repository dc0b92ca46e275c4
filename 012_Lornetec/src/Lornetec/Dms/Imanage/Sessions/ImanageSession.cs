using iManage.Work.Tools.Host;

namespace Lornetec.Dms.Imanage.Sessions
{
    /// <summary>
    /// Thin wrapper that owns the host session; Dispose releases that session.
    /// </summary>
    internal sealed class ImanageSession : IImanageSession
    {
        public IWHostSession2 Handle { get; }

        public ImanageSession(IWHostSession2 session)
        {
            Handle = session;
        }

        public bool Connected => Handle.Connected;

        public string UserEmail => Handle.UserEmail;

        public string EndpointUrl => Handle.Url;

        /// <summary>The client id the host session was created with.</summary>
        public string ClientId { get; init; }

        public string UserIdentity => UserEmail;

        public void Dispose()
        {
            Handle.Dispose();
        }
    }
}
