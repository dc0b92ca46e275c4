/*
 * Keeps size-limit reports in one dictionary keyed by session user and mailbox, and tags each
 * report with an update number. Set and ForSession take the same lock and prune expired entries
 * before doing anything else. Set then trims the oldest entries by update number, first within the
 * session and then across the whole store. ForSession returns entries sorted by that number, which
 * gives recency ordering that does not depend on the clock.
 */
namespace Lornetec.HttpListener.Sweeper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>The size limit reported for a mailbox.</summary>
    public sealed record MailboxSizeLimitEntry(string Mailbox, long MaxMessageSizeBytes, string Source, DateTime ExpiresAtUtc);

    /// <summary>
    /// Per-session store of mailbox → size limit, as reported by client apps.
    /// Reports expire after <see cref="Ttl"/> and are capped in count, per session and overall;
    /// the most recent reports win.
    /// </summary>
    public sealed class MailboxSizeLimitStore
    {
        public static readonly TimeSpan Ttl = TimeSpan.FromHours(12);
        public const int MaxEntries = 4096;
        public const int MaxEntriesPerSession = 8;

        /// <summary>
        /// Keys compare the session user case-insensitively and the mailbox ordinally, so "Alice"
        /// and "alice" share entries.
        /// </summary>
        readonly Dictionary<(string SessionUser, string Mailbox), (MailboxSizeLimitEntry Entry, long Update)> Entries =
            new Dictionary<(string, string), (MailboxSizeLimitEntry, long)>(new KeyComparer());

        readonly object Lock = new object();
        readonly TimeProvider Clock;
        /// <summary>
        /// Only incremented under Lock, so update numbers are strictly increasing and never tie,
        /// even when two reports share a timestamp.
        /// </summary>
        long UpdateCounter;

        public MailboxSizeLimitStore(TimeProvider timeProvider = null)
        {
            Clock = timeProvider ?? TimeProvider.System;
        }

        /// <summary>Stores the limit; returns how many entries the session now holds.</summary>
        public int Set(string sessionUser, string mailboxKey, long maxMessageSizeBytes, string source)
        {
            lock (Lock)
            {
                DateTime now = NowUtc();
                // Pruning first keeps expired entries from counting against either cap.
                Prune(now);

                MailboxSizeLimitEntry entry = new MailboxSizeLimitEntry(mailboxKey, maxMessageSizeBytes, source, now.Add(Ttl));
                // Re-reporting a known mailbox replaces its entry, refreshes its expiry and gives
                // it the newest update number.
                Entries[(sessionUser, mailboxKey)] = (entry, ++UpdateCounter);

                // The new entry holds the highest update number, so trims remove older ones. For
                // example, a ninth mailbox in a session drops that session's oldest.
                Trim(SessionEntries(sessionUser), MaxEntriesPerSession);
                // This global cap can evict the oldest entries of other sessions.
                if (Entries.Count > MaxEntries)
                    Trim(Entries.ToArray(), MaxEntries);

                return SessionEntries(sessionUser).Length;
            }
        }

        /// <summary>The session's unexpired limits, most recently reported first.</summary>
        public IReadOnlyList<MailboxSizeLimitEntry> ForSession(string sessionUser)
        {
            lock (Lock)
            {
                Prune(NowUtc());
                return SessionEntries(sessionUser).OrderByDescending(kv => kv.Value.Update).Select(kv => kv.Value.Entry).ToArray();
            }
        }

        DateTime NowUtc() => Clock.GetUtcNow().UtcDateTime;

        void Prune(DateTime now)
        {
            // Keys are copied to an array first, because removing during enumeration of the
            // dictionary would throw. An entry expiring exactly now counts as expired.
            foreach ((string SessionUser, string Mailbox) key in Entries.Where(kv => kv.Value.Entry.ExpiresAtUtc <= now).Select(kv => kv.Key).ToArray())
                Entries.Remove(key);
        }

        KeyValuePair<(string SessionUser, string Mailbox), (MailboxSizeLimitEntry Entry, long Update)>[] SessionEntries(string sessionUser)
            => Entries.Where(kv => KeyComparer.UserComparer.Equals(kv.Key.SessionUser, sessionUser)).ToArray();

        void Trim(KeyValuePair<(string SessionUser, string Mailbox), (MailboxSizeLimitEntry Entry, long Update)>[] snapshot, int cap)
        {
            if (snapshot.Length <= cap)
                return;

            // Removes the Length minus cap lowest update numbers; for example, 10 entries with a
            // cap of 8 lose the 2 oldest.
            foreach (KeyValuePair<(string, string), (MailboxSizeLimitEntry, long)> kv in snapshot.OrderBy(kv => kv.Value.Update).Take(snapshot.Length - cap))
                Entries.Remove(kv.Key);
        }

        class KeyComparer : IEqualityComparer<(string SessionUser, string Mailbox)>
        {
            public static readonly IEqualityComparer<string> UserComparer = StringComparer.OrdinalIgnoreCase;

            public bool Equals((string SessionUser, string Mailbox) x, (string SessionUser, string Mailbox) y)
                => UserComparer.Equals(x.SessionUser, y.SessionUser) && StringComparer.Ordinal.Equals(x.Mailbox, y.Mailbox);

            /// <summary>
            /// The hash uses the same comparers as Equals, so case-variant users land in the same
            /// bucket.
            /// </summary>
            public int GetHashCode((string SessionUser, string Mailbox) obj)
                => HashCode.Combine(UserComparer.GetHashCode(obj.SessionUser), StringComparer.Ordinal.GetHashCode(obj.Mailbox));
        }
    }
}
