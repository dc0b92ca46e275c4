/*
 * Exposes two transport queries, "dms.quaritra.signIn" and "dms.quaritra.signOut", that read the
 * tenants JSON setting at call time and hand it, with the requested URL, to the handler's sign-in
 * and sign-out methods. Sign-out clears browser site data for a set of origins and updates the
 * shared QuaritraSignInState only when every origin cleared. ForgetAsync applies the same rule to
 * a single removed tenant. No settings are contributed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Dms.Quaritra;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.UI.Shell.Dms.Browser;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Sweeper.UI.Shell.Settings;
using Lornetec.WebFrame.Abstractions.Queries;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WebFrame.Abstractions.Transport;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Dms;

internal sealed partial class QuaritraSessionsHandler : IShellTransportContributor, IQuaritraRemovedTenantCleanup
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(QuaritraSessionsHandler));

	internal const string MicrosoftLoginOrigin = "https://login.microsoftonline.com";

	private readonly IBrowserSiteData _siteData;
	private readonly QuaritraSignInState _signInState;
	private readonly IQuaritraSignIn _signIn;

	public QuaritraSessionsHandler(IBrowserSiteData siteData, QuaritraSignInState signInState, IQuaritraSignIn signIn)
	{
		_siteData = siteData;
		_signInState = signInState;
		_signIn = signIn;
	}

	public void Attach(TransportHost transport, SettingsBinder binder)
	{
		new SignOutHandler(this).Register(transport);
		new SignInHandler(this).Register(transport);
	}

	public System.Collections.Generic.IEnumerable<ISetting> CreateSettings() => System.Array.Empty<ISetting>();

	private sealed class SignInHandler(QuaritraSessionsHandler owner)
		: QueryHandler<SignInRequest, SignInResponse>("dms.quaritra.signIn")
	{
		/// <summary>
		/// A null request passes a null URL through. The tenants setting is read on every call, so
		/// edits apply without registering again.
		/// </summary>
		public override Task<SignInResponse> HandleAsync(SignInRequest request) =>
			Task.FromResult(owner.SignIn(SweeperQuaritraSettings.TenantsJson.Value, request?.Url));
	}

	private sealed class SignOutHandler(QuaritraSessionsHandler owner)
		: QueryHandler<SignOutRequest, SignOutResponse>("dms.quaritra.signOut")
	{
		public override Task<SignOutResponse> HandleAsync(SignOutRequest request) =>
			owner.SignOutAsync(SweeperQuaritraSettings.TenantsJson.Value, request?.Url);
	}

	internal sealed class SignInRequest : IQuaritraSignInRequest
	{
		public string Url { get; set; } = string.Empty;
	}

	internal sealed class SignOutRequest : IQuaritraSignOutRequest
	{
		public string? Url { get; set; }
	}

	internal sealed class SignInResponse : IQuaritraSignInResponse
	{
		public bool SignedIn { get; set; }
	}

	internal sealed class SignOutResponse : IQuaritraSignOutResponse
	{
		public bool SignedOut { get; set; }
	}

	/// <summary>
	/// A null tenantUrl means every configured tenant. A blank response, with SignedOut false,
	/// means nothing was recorded as signed out.
	/// </summary>
	internal async Task<SignOutResponse> SignOutAsync(string? tenantsJson, string? tenantUrl = null)
	{
		try
		{
			var origins = SignOutOrigins(tenantsJson, tenantUrl);
			// An empty origin list means the URL matched no configured tenant, so no site data is
			// touched.
			if (origins.Count == 0)
			{
				Log.Warn("Renvobex 365 sign-out ignored: not a configured tenant.");
				return new SignOutResponse();
			}
			var cleared = await _siteData.ClearAsync(origins).ConfigureAwait(false);
			// ClearAsync reports how many origins it cleared. With 3 origins and 2 cleared, this
			// returns SignedOut false and leaves the sign-in state as it was, so the tenant still
			// reads as signed in.
			if (cleared < origins.Count)
			{
				Log.Warn($"Renvobex 365 sign-out incomplete: cleared {cleared} of {origins.Count} origin(s).");
				return new SignOutResponse();
			}
			Log.Info($"Renvobex 365 sign-out cleared {cleared} of {origins.Count} origin(s).");
			if (tenantUrl == null)
			{
				_signInState.MarkAllSignedOut();
			}
			else
			{
				_signInState.MarkSignedOut(tenantUrl);
			}
			return new SignOutResponse { SignedOut = true };
		}
		catch (Exception exception)
		{
			Log.Error("Renvobex 365 sign-out failed", exception);
			return new SignOutResponse();
		}
	}

	// A failed clear is logged and swallowed.
	public async Task ForgetAsync(string tenantUrl)
	{
		try
		{
			// The key is the scheme, host and port of the normalized URL. If normalization fails,
			// the key is null, the clear is skipped and the tenant is still marked signed out.
			var key = QuaritraTenantUrl.TryNormalize(tenantUrl)?.GetLeftPart(UriPartial.Authority);
			// The && short-circuits, so ClearAsync runs only for a non-null key. A result below 1
			// means nothing cleared, and the early return keeps the signed-in mark.
			if (key != null && await _siteData.ClearAsync(new[] { key }).ConfigureAwait(false) < 1)
			{
				Log.Warn("Renvobex 365 remove tenant: its site data did not clear, so it stays signed in.");
				return;
			}
			_signInState.MarkSignedOut(tenantUrl);
		}
		catch (Exception exception)
		{
			Log.Error("Renvobex 365 remove tenant: clearing its site data failed", exception);
		}
	}
}
