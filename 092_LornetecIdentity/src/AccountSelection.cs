using System;
using System.Collections.Generic;

namespace Lornetec.Identity
{
    /// <summary>
    /// Pure selection of which cached account to reuse for <c>acquireTokenSilent</c>
    /// when more than one account is in the cache.
    /// </summary>
    internal static class AccountSelection
    {
        /// <summary>
        /// Returns the index of the preferred account, or null for a clean prompt.
        /// An explicit, missing PreferredHomeId is an account mismatch, not a cue to
        /// guess the first account.
        /// </summary>
        public static int? IndexOfPreferred(IReadOnlyList<string> homeAccountIds, string preferredHomeId)
        {
            // With no cached accounts there is nothing to reuse, so the caller prompts.
            if (homeAccountIds == null || homeAccountIds.Count == 0)
            {
                return null;
            }
            if (!string.IsNullOrEmpty(preferredHomeId))
            {
                for (int i = 0; i < homeAccountIds.Count; i++)
                {
                    // Ordinal comparison, so a home account id that differs only in case counts as
                    // a mismatch.
                    if (string.Equals(homeAccountIds[i], preferredHomeId, StringComparison.Ordinal))
                    {
                        return i;
                    }
                }
                // A requested id that isn't cached returns null rather than falling back to index
                // 0.
                return null;
            }
            // No preference means the first cached account.
            return 0;
        }
    }
}
