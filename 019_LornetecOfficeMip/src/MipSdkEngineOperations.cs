/*
 * Wraps the MIP SDK file engine for the rest of the component. OpenAsync resolves the signed-in
 * account, binds it to one shared auth delegate, and either reuses the cached engine session or
 * builds a new one before asking that engine for a file handler. A session bundles an engine, its
 * profile and its context, and it is replaced whenever the resolved account's identity differs
 * from the cached one. Teardown runs in engine, profile, context order. BeginRequest and
 * EndRequest carry per-request auth state into the delegate, and the last auth failure can be
 * taken afterwards.
 */
namespace Lornetec.Office.Mip;

using Lornetec.Identity;
using Lornetec.Utilities.NetStandard.Logging;
using log4net;
using Microsoft.InformationProtection;
using Microsoft.InformationProtection.File;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The real MIP SDK binding of <see cref="IMipEngineOperations"/>. Binds the signed-in
/// account before engine use, rebuilds the engine when the signed-in account changes, and
/// <see cref="Dispose"/> releases the engine → profile → context chain.
/// </summary>
internal sealed class MipSdkEngineOperations : IMipEngineOperations, IDisposable
{
    /// <summary>
    /// The lock and flag are static, so MIP.Initialize runs at most once per process however many
    /// instances exist.
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);
    private static readonly object mipInitLock = new object();
    private static bool mipInitialized;

    private readonly IAuthCoordinator authCoordinator;
    private readonly MipOptions options;
    private readonly string dataDirectory;
    private readonly MipAuthDelegate engineAuthDelegate;
    /// <summary>
    /// Defaults to CreateSessionAsync, and tests can supply their own session factory.
    /// </summary>
    private readonly Func<AccountInfo, CancellationToken, Task<MipEngineSession>> createSession;

    /// <summary>
    /// Null until the first OpenAsync and again after DisposeCore.
    /// </summary>
    private MipEngineSession? session;

    public MipSdkEngineOperations(
        IAuthCoordinator authCoordinator,
        MipOptions options,
        string dataDirectory,
        Func<AccountInfo, CancellationToken, Task<MipEngineSession>>? createSession = null)
    {
        ArgumentNullException.ThrowIfNull(authCoordinator);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentException.ThrowIfNullOrWhiteSpace(dataDirectory);

        this.authCoordinator = authCoordinator;
        this.options = options;
        this.dataDirectory = dataDirectory;
        // Built once and handed to every engine, so bound-account and request state outlive engine
        // rebuilds.
        this.engineAuthDelegate = new MipAuthDelegate(authCoordinator);
        this.createSession = createSession ?? CreateSessionAsync;
    }

    public void BeginRequest(IdentityAuthContext auth, CancellationToken ct) =>
        engineAuthDelegate.BeginRequest(auth, ct);

    public void EndRequest() => engineAuthDelegate.EndRequest();

    public MipException? TakeLastAuthFailure() => engineAuthDelegate.TakeLastFailure();

    public string? EngineAccount => session?.Account;

    public AccountInfo? BoundAccount => engineAuthDelegate.BoundAccount;

    /// <summary>
    /// Bind the signed-in account, ensure the engine, then create a local file handler.
    /// </summary>
    public async Task<IFileHandler> OpenAsync(string fullPath, MipRequestContext ctx, CancellationToken ct)
    {
        var engine = await EnsureEngineCoreAsync(ctx, ct).ConfigureAwait(false);
        // The SDK calls take no token, so cancellation is checked between engine setup and handler
        // creation.
        ct.ThrowIfCancellationRequested();
        return await engine.CreateFileHandlerAsync(fullPath, fullPath, false, null, true)
            .ConfigureAwait(false);
    }

    private async Task<IFileEngine> EnsureEngineCoreAsync(MipRequestContext ctx, CancellationToken ct)
    {
        var account = await MipSignIn.ResolveEngineAccountAsync(authCoordinator, ctx.Auth, ct)
            .ConfigureAwait(false);
        ct.ThrowIfCancellationRequested();

        // Binding happens before the identity check, so a reused engine also gets tokens for the
        // currently resolved account.
        engineAuthDelegate.BindAccount(account);
        var identity = AccountIdentity(account);

        if (session is { } existing)
        {
            // The comparison ignores case, so identities differing only in letter case keep the
            // existing engine.
            if (string.Equals(existing.Identity, identity, StringComparison.OrdinalIgnoreCase))
            {
                return existing.Engine;
            }

            log.Info("The signed-in Microsoft account changed; rebuilding the Purview engine.");
            // DisposeCore leaves session null, so if createSession then throws, the next call
            // retries from scratch.
            DisposeCore();
        }

        session = await createSession(account, ct).ConfigureAwait(false);
        return session.Engine;
    }

    /// <summary>
    /// HomeAccountId wins when present; an account with a blank HomeAccountId and Username "a@b"
    /// yields "a@b".
    /// </summary>
    private static string AccountIdentity(AccountInfo account) =>
        string.IsNullOrWhiteSpace(account.HomeAccountId) ? account.Username : account.HomeAccountId;

    private async Task<MipEngineSession> CreateSessionAsync(AccountInfo account, CancellationToken ct)
    {
        MipContext? context = null;
        IFileProfile? profile = null;

        try
        {
            InitializeMip();
            context = CreateContext();
            // The profile caches on disk, and its consent delegate accepts every consent prompt.
            profile = await MIP.LoadFileProfileAsync(new FileProfileSettings(
                context,
                CacheStorageType.OnDisk,
                new AcceptAllConsentDelegate()))
                .ConfigureAwait(false);
            ct.ThrowIfCancellationRequested();

            var engineSettings = new FileEngineSettings(
                account.Username,
                engineAuthDelegate,
                string.Empty,
                "en-US")
            {
                ProtectionOnlyEngine = true,
                Identity = new Identity(account.Username)
            };
            var engine = await profile.AddEngineAsync(engineSettings)
                .ConfigureAwait(false);
            ct.ThrowIfCancellationRequested();

            return new MipEngineSession(AccountIdentity(account), account.Username,
                engine, profile, context);
        }
        catch
        {
            // Whatever was built so far is torn down in reverse order before the original
            // exception is rethrown.
            DisposeOrShutdown(profile);
            ShutdownContext(context);
            throw;
        }
    }

    private MipContext CreateContext()
    {
        // CreateDirectory does nothing if the folder exists, and MipConfiguration then uses it as
        // its storage path.
        Directory.CreateDirectory(dataDirectory);
        var applicationInfo = new ApplicationInfo
        {
            ApplicationId = MipIdentityProfile.ResolveClientId(options.ClientIdOverride)
                ?? "00000000-0000-0000-0000-000000000000",
            ApplicationName = "Lornetec Desktop",
            ApplicationVersion = typeof(MipSdkEngineOperations).Assembly.GetName().Version?.ToString()
                ?? "1.0.0",
        };
        var configuration = new MipConfiguration(
            applicationInfo,
            dataDirectory,
            LogLevel.Error,
            false,
            CacheStorageType.OnDisk);
        return MIP.CreateMipContext(configuration);
    }

    private static void InitializeMip()
    {
        lock (mipInitLock)
        {
            if (mipInitialized)
            {
                return;
            }

            // An x64 folder under the app base is passed to the SDK only if it exists; otherwise
            // null is passed.
            var sidecarDirectory = Path.Combine(AppContext.BaseDirectory, "x64");
            MIP.Initialize(
                MipComponent.File,
                Directory.Exists(sidecarDirectory) ? sidecarDirectory : null);
            // The flag is set only after Initialize returns, so a throwing initialization is
            // attempted again on the next session.
            mipInitialized = true;
        }
    }

    public void Dispose() => DisposeCore();

    private void DisposeCore()
    {
        // Reads the field once; a null session makes disposal a no-op, so repeated Dispose calls
        // are harmless.
        var disposed = session;
        if (disposed is null)
        {
            return;
        }

        DisposeOrShutdown(disposed.Engine);
        DisposeOrShutdown(disposed.Profile);
        ShutdownContext(disposed.Context);
        session = null;
    }

    private static void DisposeOrShutdown(IDisposable? disposable)
    {
        if (disposable is null)
        {
            return;
        }

        // The type name is captured before Dispose so the warning can still name the object.
        var typeName = disposable.GetType().Name;
        try
        {
            disposable.Dispose();
        }
        catch (Exception ex)
        {
            // Failures are logged, not thrown, so teardown inside the catch block cannot replace
            // the original exception.
            log.Warn($"Disposing MIP {typeName} threw: {ex.GetType().Name}: {ex.Message}");
        }
    }

    private static void ShutdownContext(MipContext? context)
    {
        if (context is null)
        {
            return;
        }

        try
        {
            // ShutDown comes before Dispose, and a throw from either is logged and swallowed like
            // other teardown failures.
            context.ShutDown();
            context.Dispose();
        }
        catch (Exception ex)
        {
            log.Warn($"MIP shutdown threw: {ex.GetType().Name}: {ex.Message}");
        }
    }
}
