/*
 * Registers the connector's services as singletons. A single session token provider backs both the
 * token-provider and token-cache interfaces, the REST client authenticates through it, and the
 * download strategy and version provider are built on that REST client.
 */
using System;
using System.Net.Http;

using Autofac;
using Lornetec.Dms.Quaritra.Rest;
using Lornetec.Ioc;

namespace Lornetec.Dms.Quaritra
{
	/// <summary>
	/// Container registrations for the Renvobex 365 connector.
	/// </summary>
	public sealed class QuaritraModule : BaseIocModule
	{
		private readonly Func<string> m_defaultTenantUrl;
		private readonly Func<Uri, QuaritraAccessToken> m_signIn;

		/// <param name="defaultTenantUrl">Supplies the default tenant URL.</param>
		/// <param name="signIn">
		/// Optional interactive sign-in delegate, handed to the session token provider.
		/// </param>
		public QuaritraModule(
			Func<string> defaultTenantUrl,
			Func<Uri, QuaritraAccessToken> signIn = null)
		{
			m_defaultTenantUrl = defaultTenantUrl;
			m_signIn = signIn;
		}

		/// <inheritdoc />
		public override void Register(IocContainer container)
		{
			// In-session access-token cache.
			container.RegisterSingleton<QuaritraSessionTokenProvider>(
				ctx => new QuaritraSessionTokenProvider(signIn: m_signIn));
			// Both interfaces resolve the same concrete singleton, so a token remembered through
			// the cache is the one the REST client's provider later hands out.
			container.RegisterSingleton<IQuaritraTokenProvider>(
				ctx => ctx.Resolve<QuaritraSessionTokenProvider>());
			container.RegisterSingleton<IQuaritraTokenCache>(
				ctx => ctx.Resolve<QuaritraSessionTokenProvider>());

			container.RegisterSingleton<IQuaritraRestClient>(
				ctx => new QuaritraRestClient(ctx.Resolve<IQuaritraTokenProvider>()));

			container.RegisterSingleton<IQuaritraDownloadStrategy>(
				ctx => new HttpQuaritraDownloadStrategy(
					QuaritraHttpTransport.Client,
					ctx.Resolve<IQuaritraRestClient>()));

			// The tenant delegate is passed on unevaluated, so the version provider reads the
			// default tenant on each lookup rather than once here.
			container.RegisterSingleton<IDmsInputFileVersionsProvider<QuaritraFileDescriptor>>(
				ctx => new QuaritraFileVersionsProvider(
					ctx.Resolve<IQuaritraRestClient>(), m_defaultTenantUrl));
		}
	}
}
