using System;
using System.Collections.Generic;

namespace Lornetec.Dms.SharePoint.Common
{
    /// <summary>
    /// Pure helpers for choosing the preferred account.
    /// </summary>
    internal static class AccountSelection
    {
        /// <summary>
        /// Given the list of account HomeAccountIds returned by the identity store and the
        /// preferred HomeAccountId stored on disk, returns the index of the matching account,
        /// 0 if no preference is set, or null if the list is empty or the preferred account
        /// is no longer present.
        /// </summary>
        public static int? IndexOfPreferred(IReadOnlyList<string> homeAccountIds, string preferredHomeId)
        {
            if (homeAccountIds == null || homeAccountIds.Count == 0)
                return null;
            // With no stored preference, the first account is chosen.
            if (string.IsNullOrEmpty(preferredHomeId))
                return 0;

            for (var i = 0; i < homeAccountIds.Count; i++)
            {
                // Ordinal comparison, so the IDs must match case-sensitively.
                if (string.Equals(homeAccountIds[i], preferredHomeId, StringComparison.Ordinal))
                    return i;
            }
            // The preference is set but its account is no longer in the list, so no fallback to
            // index 0.
            return null;
        }
    }
}
