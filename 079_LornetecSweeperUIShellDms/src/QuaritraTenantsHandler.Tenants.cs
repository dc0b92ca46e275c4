using System.Collections.Generic;
using System.Linq;
using Lornetec.Dms.Quaritra;
using Lornetec.Sweeper.UI.Shell.Settings;

namespace Lornetec.Sweeper.UI.Shell.Dms {
    internal sealed partial class QuaritraTenantsHandler {
        /// <summary>The saved tenant list; an unparseable value is logged and reads as empty.</summary>
        static IReadOnlyList<QuaritraTenant> LoadTenants() =>
            QuaritraTenants.Parse(SweeperQuaritraSettings.TenantsJson.Value, Log.Warn);

        /// <summary>The tenant rows the section shows (the <c>IQuaritraTenant</c> shape): URL, name
        /// (derived from the URL when none was given), default flag, whether the list is
        /// policy-enforced and whether the tenant is signed in.</summary>
        internal static object[] ProjectTenants(string? tenantsJson, bool policyEnforced, QuaritraSignInState signIn) =>
            QuaritraTenants.Parse(tenantsJson, Log.Warn)
                .Select(t => (object) new {
                    url              = t.Url,
                    name             = string.IsNullOrEmpty(t.Name) ? QuaritraTenants.DeriveName(t.Url) : t.Name,
                    isDefault        = t.IsDefault,
                    isPolicyEnforced = policyEnforced,
                    signedIn         = signIn.IsSignedIn(t.Url)
                })
                .ToArray();
    }
}
