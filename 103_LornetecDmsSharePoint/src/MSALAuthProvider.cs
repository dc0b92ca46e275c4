using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensions.Msal;
using System.Configuration;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace Lornetec.Dms.SharePoint;

/// <summary>
/// Lazily builds one MSAL public client with a disk-backed token cache; sign-in calls are
/// serialised by a single-slot semaphore, while the failure counters are read before that lock is
/// taken.
/// </summary>
public class MSALAuthProvider : IDisposable
{
    private IPublicClientApplication _publicClientApp;
    private MsalCacheHelper _cacheHelper;
    private readonly SemaphoreSlim _authLock = new(1, 1);
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    // Track silent auth failures to avoid repeated failed attempts
    private int _silentAuthFailureCount;
    private DateTime? _lastSilentAuthFailure;

    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();

    public MSALAuthProvider()
    {
    }

    /// <summary>
    /// Runs outside the lock, so two first calls can both see a null client and both build one; the
    /// last assignment wins.
    /// </summary>
    private async Task InitialiseIfRequiredAsync()
    {
        if (_publicClientApp is not null) return;

        Logger.Info("Initialising MSALAuthProvider");
        var clientId = ConfigurationManager.AppSettings["AzureApplicationClientId"];
        // A missing app setting fails here on every call, since the client stays null and
        // initialisation is retried.
        if (clientId is null) throw new Exception("AzureApplicationClientId is required");

        // Initialize cache helper for token persistence on Windows
        var storageProperties = new StorageCreationPropertiesBuilder(
            "lornetec_msal_cache.dat",
            MsalCacheHelper.UserRootDirectory)
            .Build();

        _cacheHelper = await MsalCacheHelper.CreateAsync(storageProperties);
        // Throws if the cache cannot be persisted on this machine, so sign-in fails rather than
        // silently losing tokens.
        _cacheHelper.VerifyPersistence();

        _publicClientApp = PublicClientApplicationBuilder
            .Create(clientId) // This is your Application (client) ID
            .WithAuthority(AzureCloudInstance.AzurePublic, "common", true) // Use common to support multiple tenants
            .WithDefaultRedirectUri()
            .Build();

        // Register cache AFTER creating the app instance
        _cacheHelper.RegisterCache(_publicClientApp.UserTokenCache);
        Logger.Info("Initialised MSALAuthProvider");
    }

    /// <summary>
    /// Authenticates using MSAL. If forceInteractiveAuth is true, always starts background authentication flow.
    /// If false, attempts silent authentication first, failing fast if no cached token exists.
    /// </summary>
    public async Task<AuthenticationResult?> AuthenticateAsync(bool forceInteractiveAuth = false, bool isBackgroundJob = false)
    {
        // The throttle check below uses counters from earlier calls, so it only takes effect after
        // initialisation has succeeded once.
        await InitialiseIfRequiredAsync();

        // Skip silent auth if we've recently failed and this is not a user-initiated interactive auth request.
        // This prevents spamming Microsoft's servers with auth attempts when no credentials are available,
        // which can trigger "Your login method is too weak" errors.
        // We bypass this when user explicitly requests interactive login (e.g., clicks "Login" button).
        if (!forceInteractiveAuth && ShouldSkipSilentAuth())
        {
            Logger.Info("Suppressing silent SharePoint auth due to recent failures (no credentials available)");
            return null;
        }

        await _authLock.WaitAsync();
        try
        {
            if (_publicClientApp == null)
            {
                throw new Exception("MSALAuthProvider has not been initialized");
            }
            string[] scopes = new string[] { "Files.ReadWrite.All", "User.Read", "Sites.Read.All" };

            // First, try to get token silently using cached credentials
            var accounts = await _publicClientApp.GetAccountsAsync();
            // With no cached account this is null, and the silent call then throws
            // MsalUiRequiredException, which counts as a failure.
            var account = accounts.FirstOrDefault();

            try
            {
                // Skip silent auth attempt if force requested
                if (forceInteractiveAuth)
                {
                    // Throwing the UI-required exception routes a forced request into the same
                    // interactive branch as a real cache miss; the message text is never read.
                    throw new MsalUiRequiredException("PLACEHOLDER", "PLACEHOLDER");
                }

                var result = await _publicClientApp.AcquireTokenSilent(scopes, account)
                    .ExecuteAsync();
                ResetAuthFailureTracking(); // Reset failure tracking on success
                return result;
            }
            catch (MsalUiRequiredException)
            {
                // Only attempt interactive auth if user explicitly requested it
                // This prevents background polling (e.g., GetFilesAsync) from triggering
                // login dialogs that would trap the user's mouse on the user's desktop
                if (!forceInteractiveAuth)
                {
                    // Only background (non-forced) misses are counted; a cancelled interactive
                    // attempt leaves the counters unchanged.
                    HandleAuthFailure();
                    Logger.Info($"Silent SharePoint auth failed (no cached token). Failure count: {_silentAuthFailureCount}");
                    return null;
                }

                try
                {
                    // If interactive auth required, let user pick account
                    Logger.Info("Acquiring MSAL token interactively (user-initiated)");
                    var builder = _publicClientApp.AcquireTokenInteractive(scopes)
                        .WithAccount(accounts.FirstOrDefault())
                        .WithPrompt(Prompt.SelectAccount);

                    // For Office Add-ins, set the parent window to the foreground window
                    // so the MSAL auth dialog doesn't trap the user's mouse in the add-in pane
                    if (isBackgroundJob)
                    {
                        // Can return zero when no window has focus, in which case MSAL picks its
                        // own parent.
                        IntPtr foregroundWindow = GetForegroundWindow();
                        if (foregroundWindow != IntPtr.Zero)
                        {
                            Logger.Info($"Setting MSAL auth dialog parent to foreground window (handle: {foregroundWindow}) for Office add-in scenario");
                            builder = builder.WithParentActivityOrWindow(foregroundWindow);
                        }
                    }

                    var result = await builder.ExecuteAsync();
                    ResetAuthFailureTracking(); // Reset failure tracking on success
                    return result;
                }
                catch (MsalClientException ex) when (ex.ErrorCode == "authentication_canceled")
                {
                    Logger.Info("User cancelled SharePoint authentication");
                    // Callers can tell a user cancel from other failures by this type; other MSAL
                    // errors propagate unchanged.
                    throw new SharePointAuthCancelledException("User cancelled authentication", ex);
                }
            }
        }
        finally
        {
            // Released on every path, including the early null returns and rethrown exceptions.
            _authLock.Release();
        }
    }

    public async Task<string?> GetCurrentTenantId()
    {
        await InitialiseIfRequiredAsync();

        if (_publicClientApp is null)
        {
            return null;
        }
        var accounts = await _publicClientApp.GetAccountsAsync();
        // Uses the first cached account only; returns null when signed out.
        return accounts.FirstOrDefault()?.HomeAccountId?.TenantId;
    }

    public static string? ExtractTenantFromUrl(string url)
    {
        try
        {
            var uri = new Uri(url);
            if (uri.Host.EndsWith(".sharepoint.com", StringComparison.OrdinalIgnoreCase))
            {
                // Extract tenant from URL like: https://{tenant}.sharepoint.com/...
                var parts = uri.Host.Split('.');
                // A host of exactly "sharepoint.com" splits into two parts and is rejected.
                if (parts.Length >= 3)
                {
                    return parts[0];
                }
            }
        }
        catch
        {
            // URL parsing failed, return null
        }
        return null;
    }

    /// <summary>
    /// Determines whether to skip silent authentication based on recent failure history.
    /// Skip if we've failed at least 2 times in the last 10 minutes.
    /// This prevents spamming auth attempts when no credentials are available.
    /// </summary>
    private bool ShouldSkipSilentAuth()
    {
        // Null means no failure since the last reset, so silent sign-in is allowed.
        if (_lastSilentAuthFailure == null)
        {
            return false;
        }

        // Reset counter if it has been more than 10 minutes since last failure
        var timeSinceLastFailure = DateTime.UtcNow - _lastSilentAuthFailure.Value;
        // The window runs from the latest failure, so each new failure extends it: failures at 0
        // and 9 minutes keep skipping until 19 minutes.
        if (timeSinceLastFailure.TotalMinutes > 10)
        {
            ResetAuthFailureTracking();
            return false;
        }

        // Skip if we've failed at least twice recently
        return _silentAuthFailureCount >= 2;
    }

    /// <summary>
    /// Records a silent authentication failure for tracking purposes
    /// </summary>
    private void HandleAuthFailure()
    {
        _silentAuthFailureCount++;
        _lastSilentAuthFailure = DateTime.UtcNow;
        Logger.Debug($"Recorded silent auth failure #{_silentAuthFailureCount}");
    }

    /// <summary>
    /// Resets auth failure tracking. Used when:
    /// - Auth succeeds
    /// - Time window has expired
    /// - Cache is cleared (user logged out)
    /// </summary>
    private void ResetAuthFailureTracking()
    {
        if (_silentAuthFailureCount > 0)
        {
            Logger.Debug("Resetting silent auth failure tracking (auth succeeded)");
        }
        _silentAuthFailureCount = 0;
        _lastSilentAuthFailure = null;
    }

    public async Task ClearTokenCache()
    {
        Logger.Info("Clearing MSAL token cache");
        // Unlike the other entry points this does not initialise, so signing out before any
        // sign-in throws.
        if (_publicClientApp is null)
        {
            throw new Exception("MSALAuthProvider has not been initialized");
        }

        var accounts = (await _publicClientApp.GetAccountsAsync()).ToList();
        // Accounts are re-read after each removal so the loop ends only when the cache reports
        // none left.
        while (accounts.Any())
        {
            await _publicClientApp.RemoveAsync(accounts.First());
            accounts = (await _publicClientApp.GetAccountsAsync()).ToList();
        }

        ResetAuthFailureTracking();
        Logger.Info("Cleared MSAL token cache");
    }

    public void Dispose()
    {
        // The semaphore is the only thing disposed; the client and cache helper are left as they
        // are.
        _authLock?.Dispose();
    }
}
