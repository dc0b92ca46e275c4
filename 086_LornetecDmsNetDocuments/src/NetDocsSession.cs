/*
 * Tracks whether the shared COM wrapper has been initialized, using a flag guarded by a lock, and
 * logs in only when there is no cached token or it expires within a minute. The region comes from
 * the authorization context's host name and selects the client id and secret from config. Token,
 * user name and login state are read afresh from the COM wrapper on each access.
 */
using System;
using Lornetec.Dms.NetDocuments.Models;
using Lornetec.Dms.NetDocuments.Api;
using NetDocuments.Client.COM;
using System.Runtime.InteropServices;
using Lornetec.Dms.NetDocuments.Adapters;

namespace Lornetec.Dms.NetDocuments
{
    public class NetDocsSession : INetDocsSession
    {
        private readonly INetDocsConfig m_Config;
        private readonly NetDocsComWrapper m_NetDocsComWrapper;
        /// <summary>
        /// Guards m_Initialized and serializes the login requests. The flag belongs to each session
        /// instance, while the wrapper is a shared singleton.
        /// </summary>
        private readonly object m_Lock;
        private bool m_Initialized;

        public NetDocsSession(INetDocsConfig config)
        {
            m_NetDocsComWrapper = NetDocsComWrapper.Instance;
            m_Lock = new object();
            m_Config = config;
        }
        
        /// <summary>
        /// Idempotent: the wrapper is initialized at most once for each session instance.
        /// </summary>
        public void Initialize()
        {
            lock (m_Lock)
            {
                if (m_Initialized)
                {
                    return;
                }
                m_NetDocsComWrapper.Initialize();
                m_Initialized = true;
            }
        }
        
        public void Login()
        {
            lock (m_Lock)
            {
                if (!m_Initialized)
                {
                    m_NetDocsComWrapper.Initialize();
                    m_Initialized = true;
                }

                // Offline mode is checked before the cached token, so even a valid token cannot be
                // used offline.
                if (m_NetDocsComWrapper.OfflineModeEventSubscriber.IsOffline)
                {
                    throw new InputFile.InputFileException("Offline mode detected…");
                }

                var loginResult = LoginResult;
                if (loginResult is not null && !string.IsNullOrWhiteSpace(loginResult.AccessToken))
                {
                    // The token is reused only if it expires more than one minute after now.
                    // Example: an expiry of 10:00:30 at 09:59:45 fails, because 10:00:45 is later
                    // than the expiry, so a new login is sent.
                    if (loginResult.ExpirationDate > DateTime.UtcNow.AddMinutes(1))
                    {
                        return;
                    }
                }

                var r = Region;
                if (r is not { } region)
                {
                    throw new InputFile.InputFileException("Unable to determine NetDocuments region.");
                }
                m_NetDocsComWrapper.SendLoginRequest(m_Config.GetClientId(region), m_Config.GetClientSecret(region), (int)GetForegroundWindow());
            }
        }
        
        /// <summary>
        /// Sends a login request without the initialization, offline or expiry checks that Login
        /// makes.
        /// </summary>
        public void ForceTokenRefresh()
        {
            lock (m_Lock)
            {
                var r = Region;
                if (r is not { } region)
                {
                    throw new InputFile.InputFileException("Unable to determine NetDocuments region.");
                }
                m_NetDocsComWrapper.SendLoginRequest(m_Config.GetClientId(region), m_Config.GetClientSecret(region), (int)GetForegroundWindow());
            }
        }
        
        public NetDocumentApiRegionCode? Region
        {
            get
            {
                var host = m_NetDocsComWrapper.AuthorizationContextEventsSubscriber?.AuthorizationContext?.CurrentHostName;
                // Returns null when the subscriber, the context or the host name is missing or
                // blank; callers turn that into an InputFileException.
                return string.IsNullOrWhiteSpace(host)
                    ? null
                    : NetDocumentApiRegionProvider.GetRegionFromAppUrl(host);
            }
        }

        /// <summary>
        /// LoginResult is rebuilt from COM on every access, and AccessToken and UserName each
        /// trigger their own rebuild.
        /// </summary>
        public NetDocsLoginResult LoginResult => NetDocsLoginResult.FromCom(m_NetDocsComWrapper?.AuthorizationContextMethodExecutor?.LoginResult);

        public string AccessToken => LoginResult?.AccessToken;
        public string UserName => LoginResult?.UserName;

        /// <summary>
        /// Always true here, so NetDocsService.SaveAs checks in each saved document that returns an
        /// id.
        /// </summary>
        public bool CheckIn => true;

        public bool HasCachedLogin
        {
            get
            {
                try
                {
                    // Any exception while reading the login result counts as no cached login
                    // rather than propagating.
                    return LoginResult?.AccessToken?.Length > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
    }
}
