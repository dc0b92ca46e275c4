using System.Diagnostics;
using System.Runtime.CompilerServices;
using Lornetec.Utilities.NetStandard.Disposable;
using iManage.Work.Tools.Host;

namespace Lornetec.Dms.Imanage.Sessions
{
    /// <summary>
    /// Session that also owns a separate cache process; disposing it closes both.
    /// </summary>
    internal sealed class ImanageCachedSession : DisposableBase, IImanageSession
    {
        public IWHostSession2 Handle { get; }
        
        public ImanageCachedSession(IWHostSession2 session, Process cacheProcess)
        {
            Handle = session;
            _cacheProcess = cacheProcess;
        }

        public bool Connected => Handle.Connected;
        public string UserEmail => Handle.UserEmail;

        public string EndpointUrl => Handle.Url;

        /// <summary>The client id the host session was created with.</summary>
        public string ClientId { get; init; }

        public string UserIdentity => UserEmail;

        protected override void PerformDispose(bool disposing)
        {
            if (disposing)
            {
                Handle.Dispose();
            }
            
            // The process handle is closed even on the finalizer path, while the managed session
            // handle is disposed only on an explicit Dispose.
            _cacheProcess.Close();
        }

        private readonly Process _cacheProcess;
    }
}
