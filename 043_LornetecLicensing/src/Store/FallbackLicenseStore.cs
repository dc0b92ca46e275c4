using Lornetec.Licensing.Validation;
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace Lornetec.Licensing.Store
{
    /// <summary>
    /// Reads the licence from the first of its stores that has a valid one, so a store
    /// holding nothing cannot hide a licence that another still carries. Read-only.
    /// </summary>
    public sealed class FallbackLicenseStore : ILicenseStore
    {
        /// <summary>
        /// The stores, in priority order.
        /// </summary>
        private readonly IReadOnlyList<ILicenseStore> _stores;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(FallbackLicenseStore));

        public FallbackLicenseStore(IReadOnlyList<ILicenseStore> stores)
        {
            _stores = stores;
        }

        /// <summary>
        /// A store that throws is logged and skipped, and a later valid licence still wins. Only
        /// when none is valid does the first failure surface, rethrown with its original stack
        /// trace, ahead of any non-licence content. With no stores, or all empty, the result is
        /// null.
        /// </summary>
        public string Load()
        {
            Exception firstError = null;
            // The first content found that is not a valid licence, returned only where
            // no store held a valid one and none failed.
            string recognised = null;

            foreach (ILicenseStore store in _stores)
            {
                string raw;
                try
                {
                    raw = store.Load();
                }
                catch (Exception ex)
                {
                    Log.Error($"Could not read the licence from {store.GetType().Name}; trying the next store.", ex);
                    firstError ??= ex;
                    continue;
                }

                if (raw == null)
                {
                    continue;
                }

                if (LicenseActivation.FromJson(raw) != null)
                {
                    return raw;
                }

                Log.Warn($"{store.GetType().Name} holds something that is not a licence; trying the next store.");
                // Only the first such content is kept, so a higher-priority store's content wins
                // over a later one's.
                recognised ??= raw;
            }

            if (firstError != null)
            {
                ExceptionDispatchInfo.Capture(firstError).Throw();
            }

            return recognised;
        }

        public void Save(string json)
            => throw new NotSupportedException("The fallback licence store is read-only.");

        public void Remove()
            => throw new NotSupportedException("The fallback licence store is read-only.");
    }
}
