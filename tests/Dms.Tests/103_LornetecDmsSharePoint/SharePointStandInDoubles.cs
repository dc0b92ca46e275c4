using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.FileManager;
using Lornetec.Identity;
using Lornetec.Utilities.NetStandard;
using Lornetec.WebFrame.Abstractions.Transport;
using Newtonsoft.Json;

namespace Lornetec.Dms.Tests;

/// <summary>
/// Sign-in stand-in for the MSAL coordinator (Entra ID cannot be had here): one signed-in account
/// whose access token is a fixed string; signing out leaves no account, and then every acquire
/// fails as "no cached account", as the real coordinator does without a prompt.
/// </summary>
internal sealed class StandInAuthCoordinator : IAuthCoordinator
{
    private readonly string token;
    private AccountInfo? account;

    public StandInAuthCoordinator(string token, string username = "user@standin.test")
    {
        this.token = token;
        account = new AccountInfo(username, "standin-tenant", "standin-home-account", "standin-tenant");
    }

    public string ConsentRequiredMessage => "Consent required.";
    public bool IsInteractiveInFlight => false;
    public event EventHandler<AccountsChangedEventArgs>? AccountsChanged;
    public event Action<bool>? InteractiveInFlightChanged { add { } remove { } }

    public Task<Result<AuthResult, AuthFailureReason>> AcquireAsync(IReadOnlyCollection<string> scopes, IdentityAuthContext ctx, CancellationToken ct)
    {
        Result<AuthResult, AuthFailureReason> result = account is null
            ? Result.Fail<AuthResult, AuthFailureReason>(AuthFailureReason.NoCachedAccount, "No cached account; interactive sign-in required")
            : Result.Ok<AuthResult, AuthFailureReason>(new AuthResult(token, account.TenantId, account.Username, account.HomeAccountId, account.HomeTenantId, DateTimeOffset.UtcNow.AddHours(1)));
        return Task.FromResult(result);
    }

    public Task<AccountInfo> GetCurrentAccountAsync(CancellationToken ct) => Task.FromResult(account!);

    public Task<IReadOnlyList<AccountInfo>> GetAccountsAsync(CancellationToken ct) =>
        Task.FromResult<IReadOnlyList<AccountInfo>>(account is null ? Array.Empty<AccountInfo>() : new[] { account });

    public Task<AccountValidity> CheckAccountValidityAsync(string homeAccountId, CancellationToken ct) =>
        Task.FromResult(new AccountValidity(homeAccountId, account is null ? AccountValidityStatus.Invalid : AccountValidityStatus.Valid, DateTimeOffset.UtcNow));

    public Task<Result<bool, AuthFailureReason>> SignOutAsync(string homeAccountId, CancellationToken ct)
    {
        account = null;
        AccountsChanged?.Invoke(this, new AccountsChangedEventArgs(Array.Empty<AccountInfo>()));
        return Task.FromResult<Result<bool, AuthFailureReason>>(Result.Ok<bool, AuthFailureReason>(true));
    }

    public Task<bool> IsBrokerAvailableAsync(CancellationToken ct) => Task.FromResult(false);

    public void CancelInteractive()
    {
    }
}

/// <summary>
/// The file manager window on a save (its WebView page cannot run here): the window hosts the real
/// FileManagerTransportHandler over the provider, the user keeps the suggested name in the folder the
/// window opens in and clicks Save, so the page sends "file.save" with those values; what the handler
/// hands OnDone is what the window returns.
/// </summary>
internal sealed class SaveClickFileManagerLauncher(IFileManagerFileProvider provider) : IFileManagerWindowLauncher
{
    public async Task<IEnumerable<IInputFile>> LaunchAsync(IFileManagerConfig config, bool bringToFront = true)
    {
        var done = new TaskCompletionSource<IEnumerable<IInputFile>>(TaskCreationOptions.RunContinuationsAsynchronously);
        using var page = new TransportHost(_ => { });
        var handler = new FileManagerTransportHandler(page, provider) { OnDone = files => done.TrySetResult(files) };
        var save = new
        {
            providerId = config.DefaultProviderId,
            destination = config.DefaultLocation,
            saveFileLocalPath = config.SaveFileLocalPath,
            name = config.SaveFileSuggestedName + "." + config.AcceptedExtensions[0],
        };
        page.HandleMessage(JsonConvert.SerializeObject(new { type = "query", name = "file.save", queryId = "save", payload = save }));
        return await done.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    public void Clean()
    {
    }
}

/// <summary>The file manager settings left at their defaults.</summary>
internal sealed class DefaultFileManagerConfig : IFileManagerConfigProvider
{
    public bool HideMinorVersionsByDefault => false;
    public IReadOnlyCollection<string> SupportedInputExtensions => Array.Empty<string>();
}
