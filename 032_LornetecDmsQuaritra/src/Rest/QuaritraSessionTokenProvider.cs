using System;
using System.Collections.Concurrent;
using log4net;

namespace Lornetec.Dms.Quaritra.Rest
{
    /// <summary>
    /// Keeps Renvobex access tokens in memory for the lifetime of the session.
    /// Tokens are remembered when supplied and, where a sign-in function was
    /// given and sign-in is allowed (see <see cref="DmsSignInScope"/>),
    /// silently renewed. A failed sign-in is not retried for a while.
    /// </summary>
    public sealed class QuaritraSessionTokenProvider : IQuaritraTokenProvider, IQuaritraTokenCache
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(QuaritraSessionTokenProvider));
        /// <summary>
        /// Tokens count as expired one minute early, so a token expiring at 10:00 is no longer
        /// handed out from 09:59 onwards.
        /// </summary>
        private static readonly TimeSpan s_renewWithin = TimeSpan.FromMinutes(1);

        // How long a failed sign-in is remembered for, so a burst of requests
        // for a host that is not signed in does not hammer the identity layer.
        private static readonly TimeSpan s_retryAfterFailureWithin = TimeSpan.FromMinutes(2);

        /// <summary>
        /// All three maps are keyed by authority (scheme, host and port), ignoring case, so
        /// different paths on one tenant share a token.
        /// </summary>
        private readonly ConcurrentDictionary<string, QuaritraAccessToken> m_tokensByAuthority;
        private readonly ConcurrentDictionary<string, DateTimeOffset> m_lastFailureByAuthority;
        private readonly ConcurrentDictionary<string, object> m_signInLocksByAuthority;
        private readonly Func<DateTimeOffset> m_now;
        private readonly Func<Uri, QuaritraAccessToken> m_signIn;

        /// <summary>
        /// A null clock means the UTC system clock. A null sign-in function disables silent renewal
        /// entirely.
        /// </summary>
        public QuaritraSessionTokenProvider(Func<DateTimeOffset> now = null, Func<Uri, QuaritraAccessToken> signIn = null)
        {
            m_tokensByAuthority = new ConcurrentDictionary<string, QuaritraAccessToken>(StringComparer.OrdinalIgnoreCase);
            m_lastFailureByAuthority = new ConcurrentDictionary<string, DateTimeOffset>(StringComparer.OrdinalIgnoreCase);
            m_signInLocksByAuthority = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            m_now = now ?? (() => DateTimeOffset.UtcNow);
            m_signIn = signIn;
        }

        /// <summary>
        /// True when silent sign-in is available - a sign-in function was supplied.
        /// </summary>
        public bool CanSignIn
        {
            get { return m_signIn != null; }
        }

        public void Remember(QuaritraAccessToken token)
        {
            // Keeps whichever token expires later, so a token that arrives late cannot replace a
            // fresher one.
            var held = m_tokensByAuthority.AddOrUpdate(
                Authority(token.Tenant),
                token,
                (key, existing) => existing.ExpiresAt > token.ExpiresAt ? existing : token);

            // A remembered token supersedes an earlier failed sign-in - do
            // not hold back asking for one next time.
            DateTimeOffset ignored;
            // Clears the failure record under the held token's authority, so any recorded back-off
            // for that tenant ends.
            m_lastFailureByAuthority.TryRemove(Authority(held.Tenant), out ignored);
        }

        public bool HasToken(Uri tenantUrl)
        {
            return ValidTokenOrNull(Authority(tenantUrl)) != null;
        }

        public void Forget(Uri tenantUrl)
        {
            QuaritraAccessToken removed;
            // Only the token is dropped. A recorded sign-in failure still holds back renewal.
            m_tokensByAuthority.TryRemove(Authority(tenantUrl), out removed);
        }

        public void ForgetAll()
        {
            m_tokensByAuthority.Clear();
        }

        public string GetAccessToken(Uri tenantUrl)
        {
            var authority = Authority(tenantUrl);

            var valid = ValidTokenOrNull(authority);
            if (valid != null)
            {
                return valid;
            }

            if (m_signIn == null || !DmsSignInScope.IsSignInAllowed)
            {
                // No valid token is held and silent sign-in is unavailable.
                return valid;
            }

            // One lock per authority, so only one sign-in runs per tenant at a time and other
            // tenants are not blocked.
            lock (m_signInLocksByAuthority.GetOrAdd(authority, key => new object()))
            {
                // Another thread may have obtained or remembered a token
                // while we waited for the lock.
                var nowValid = ValidTokenOrNull(authority);
                if (nowValid != null)
                {
                    return nowValid;
                }

                DateTimeOffset lastFailure;
                // A failure at 10:00 makes calls return null without signing in until 10:02.
                if (m_lastFailureByAuthority.TryGetValue(authority, out lastFailure)
                    && (m_now() - lastFailure) < s_retryAfterFailureWithin)
                {
                    return null;
                }

                QuaritraAccessToken signedIn = null;
                try
                {
                    // Signs in against the authority only, not the full tenant address.
                    signedIn = m_signIn(new Uri(authority));
                }
                catch (QuaritraTokenUnreadableException e)
                {
                    // This exception's own message is logged as it stands.
                    s_log.Warn(e.Message);
                }
                catch (Exception e)
                {
                    s_log.Warn("Renvobex 365 sign-in failed for " + tenantUrl.Host + ": " + e.Message);
                }

                // A token that is missing or expires within the renewal minute is treated as a
                // failed sign-in.
                if (signedIn != null && (signedIn.ExpiresAt - s_renewWithin) > m_now())
                {
                    Remember(signedIn);
                    return signedIn.Token;
                }

                // The identity layer will not be retried for a while.
                m_lastFailureByAuthority[authority] = m_now();
                return null;
            }
        }

        private string ValidTokenOrNull(string authority)
        {
            QuaritraAccessToken token;
            if (!m_tokensByAuthority.TryGetValue(authority, out token))
            {
                return null;
            }

            if ((token.ExpiresAt - s_renewWithin) <= m_now())
            {
                return null;
            }

            return token.Token;
        }

        private static string Authority(Uri tenantUrl)
        {
            // Drops path, query and fragment, keeping scheme, host and any explicit port.
            return tenantUrl.GetLeftPart(UriPartial.Authority);
        }
    }
}
