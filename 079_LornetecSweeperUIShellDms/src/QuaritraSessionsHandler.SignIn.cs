using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Dms.Quaritra;

namespace Lornetec.Sweeper.UI.Shell.Dms;

internal sealed partial class QuaritraSessionsHandler
{
	/// <summary>
	/// Signs in to <paramref name="tenantUrl"/> when it is a configured tenant; an unknown or
	/// unparseable URL, or a failed dialog, reports not signed in.
	/// </summary>
	internal SignInResponse SignIn(string? tenantsJson, string? tenantUrl)
	{
		try
		{
			var tenant = QuaritraTenants.Configured(tenantsJson, tenantUrl, Log.Warn).FirstOrDefault();
			if (tenant == null)
			{
				Log.Warn("Renvobex 365 sign-in ignored: not a configured tenant.");
				return new SignInResponse();
			}
			return new SignInResponse { SignedIn = _signIn.SignIn(tenant) };
		}
		catch (Exception exception)
		{
			Log.Error("Renvobex 365 sign-in failed", exception);
			return new SignInResponse();
		}
	}

	/// <summary>
	/// The site-data origins a sign-out clears: the origin (scheme, host and port) of each
	/// configured tenant, or only of <paramref name="tenantUrl"/> when given, plus the Microsoft
	/// login origin, whose session would otherwise sign the tenant straight back in. Empty when no
	/// configured tenant matches.
	/// </summary>
	internal List<string> SignOutOrigins(string? tenantsJson, string? tenantUrl)
	{
		var origins = QuaritraTenants.Configured(tenantsJson, tenantUrl, Log.Warn)
			.Select(tenant => tenant.GetLeftPart(UriPartial.Authority))
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.ToList();
		if (origins.Count > 0)
		{
			origins.Add(MicrosoftLoginOrigin);
		}
		return origins;
	}
}
