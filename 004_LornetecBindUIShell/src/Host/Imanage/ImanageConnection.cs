using System.Globalization;
using System.Net.Http;
using System.Text.RegularExpressions;
using Autofac;
using Lornetec.Bind.Engine;
using Lornetec.Bind.Engine.Settings;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using Lornetec.Dms.Avalonia.Dialogs;
using Lornetec.Dms.Avalonia.Imanage;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Auth;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.Imanage.Rest;
using Lornetec.Settings;
using log4net;

namespace Lornetec.Bind.UI.Shell.Host.Imanage;

// One iManage server, from policy or the saved setting. Sign-in and its
// tokens are kept per server, so the address cannot be changed while signed
// in, and a policy address cannot be changed at all.
public sealed class ImanageConnection : IImanageClient
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ImanageConnection));
    /// <summary>
    /// Read once. Every token lookup and store is keyed by the server and this id.
    /// </summary>
    private static readonly string ClientId = new DefaultImanageConfig().ClientId;

    // A refresh refused by the iManage server rather than the network.
    private static readonly Regex RefreshRefused = new(@"\(HTTP 4\d\d\)", RegexOptions.CultureInvariant);

    // Serialises SetServer.
    private readonly object _setting = new();
    private readonly StringSetting _serverUrl;

    // The one decision every member makes: configured, or refused with the
    // reason. Swapped whole to change it, so a reader never sees the address
    // of one decision with the verdict of another.
    private volatile ServerState _state;

    private ImanageConnection.ServerState Configure()
    {
        string candidate = ImanageServerUrls.Normalize(_serverUrl.Value);

        // Names where the address came from, for the log and the refusal message.
        string changedIn = ServerLocked ? "policy ImanageServerUrl" : @"Bind\iManage\ServerUrl";
        string? serverNotHttps = null;
        string? refused = null;

        if (ImanageServerUrls.TryNormalizeEndpoint(candidate, out string? server))
        {
            Log.Info($"iManage server {server}, from {changedIn}{(ServerLocked ? " (locked)" : "")}");
        }
        else
        {
            // Userinfo stripped before it is kept or logged.
            serverNotHttps = Regex.Replace(candidate, @"//[^/@]*@", "//***@");
            refused = $@"iManage server '{serverNotHttps}' from {changedIn} is not an https address: " +
                      (ServerLocked
                          ? "ask your administrator to correct it"
                          : "check the iManage address");
            Log.Warn(refused);
        }

        // Configured only says whether the saved value is non-blank, not whether it was accepted.
        // A refused address still counts as configured.
        return new ImanageConnection.ServerState(server, !string.IsNullOrWhiteSpace(_serverUrl.Value),
            serverNotHttps, refused);
    }

    // A policy-set address is read-only.
    private bool ServerLocked => _serverUrl.IsReadOnly;

    private readonly IImanageTokenStore _store;
    private readonly IImanageOAuthClient _oauth;
    private readonly ImanageTokenManager _tokens;
    private readonly ImanageRestClient _rest;
    private readonly Func<string, string, ImanageResponse<ImanageSelection>> _pick;
    private readonly Func<string, string, string, ImanageResponse<(string Library, string Folder)>> _pickFolder;

    // The saved address, the Avalonia sign-in browser and a fresh REST client.
    public ImanageConnection(IImanageTokenStore tokenStore,
        IDmsDialogBrowserSetup browserSetup)
        : this(BindImanageRegistry.ServerUrl,
            tokenStore,
            new ImanageOAuthClient(
                auth: [new AvaloniaImanageAuthBrowser(browserSetup)],
                systemBrowserConfirmer: null,
                policy: null,
                loginUiPump: new AvaloniaImanageLoginUiPump()),
            new ImanageRestClient(),
            pick: null,
            browserSetup: browserSetup,
            pickFolder: null)
    {
    }

    // Every part can be passed in; without a picker, the iManage file picker
    // is used.
    internal ImanageConnection(StringSetting serverUrl, IImanageTokenStore tokenStore, IImanageOAuthClient oauth,
        ImanageRestClient rest,
        Func<string, string, ImanageResponse<ImanageSelection>>? pick,
        IDmsDialogBrowserSetup? browserSetup = null,
        Func<string, string, string, ImanageResponse<(string Library, string Folder)>>? pickFolder = null)
    {
        _serverUrl = serverUrl;
        // Configure reads only _serverUrl, so it must follow that assignment.
        _state = Configure();
        _store = tokenStore;
        _oauth = oauth;
        _tokens = new ImanageTokenManager(tokenStore, oauth);
        _rest = rest;
        _pick = pick ?? DefaultPick;
        _pickFolder = pickFolder ?? DefaultPickFolder;

        // These local functions capture rest and browserSetup. Without a browser setup, a no-op
        // one is used.
        ImanageResponse<ImanageSelection> DefaultPick(string token, string server) =>
            new ImanageFilePicker(rest, token, server, ClientId,
                browserSetup ?? new NoOpDmsDialogBrowserSetup()).SelectDocumentsAndFolders();

        // The file picker in folder-only mode, for the save target.
        ImanageResponse<(string Library, string Folder)> DefaultPickFolder(string token, string server, string? at) =>
            new ImanageFilePicker(rest, token, server, ClientId,
                browserSetup ?? new NoOpDmsDialogBrowserSetup()).SelectFolder(at);
    }

    // Saves a new address. A policy address cannot be changed, and a signed-in
    // server has to be signed out of first.
    public void SetServer(string url)
    {
        // Only SetServer replaces the state, and always under this lock, so its checks and its
        // write cannot interleave with another SetServer. Readers go without the lock.
        lock (_setting)
        {
            if (ServerLocked)
            {
                throw new BindQueryException("serverLocked", null);
            }

            // A stored refresh token for the current server counts as signed in, and the address
            // cannot move away from it.
            if (SignedIn(_state))
            {
                throw new BindQueryException("signOutFirst", null);
            }

            // Trimmed before saving. Configure normalises the saved value again.
            _serverUrl.Value = url.Trim();
            _state = Configure();
        }
    }

    /// <summary>
    /// A refused state is never signed in, and the token store is not asked about its address.
    /// </summary>
    private bool SignedIn(ServerState state) =>
        state.Refused is null && _store.TryGetRefreshToken(state.Server, ClientId, out _);

    // A cancel picks nothing; any other failure raises ImanageException.
    public async Task<ImanageSelection> PickAsync()
    {
        (string token, string server) = await TokenAsync(signIn: true).ConfigureAwait(false);

        // The picker runs on a threadpool thread.
        ImanageResponse<ImanageSelection> response = await Task.Run(() => _pick(token, server))
            .ConfigureAwait(false);

        switch (response)
        {
            case ImanageSuccess<ImanageSelection> success:
                return success.Result;

            case ImanageCancel:
                return new ImanageSelection(Array.Empty<ImanageFileDescriptor>(),
                    Array.Empty<ImanageFolderSelection>());

            // Only the "unauthorized" code drops the tokens. Other failures keep them.
            case ImanageFailure { ErrorCode: "unauthorized" } unauthorised:
                // The access token was refused: drop the tokens so the next
                // pick signs in again instead of failing this way forever.
                _tokens.ClearTokenState(server, ClientId);
                throw Failed("picker", unauthorised);

            default:
                throw Failed("picker", response);
        }
    }

    // The picked folder as library!folder, or null on cancel.
    public async Task<string?> PickFolderAsync(string? at = null)
    {
        (string token, string server) = await TokenAsync(signIn: true).ConfigureAwait(false);

        ImanageResponse<(string Library, string Folder)> response = await Task
            .Run(() => _pickFolder(token, server, at)).ConfigureAwait(false);

        switch (response)
        {
            case ImanageSuccess<(string Library, string Folder)> success:
                (string library, string folder) = success.Result;
                // A folder id that already holds '!' is used as is. Otherwise the library is
                // prefixed, so library "LIB" and folder "123" give "LIB!123".
                return folder.Contains('!') ? folder : $"{library}!{folder}";

            case ImanageCancel:
                return null;

            default:
                throw Failed("folder picker", response);
        }
    }

    // Synchronous, without touching the network. Null when no address is
    // configured and nothing is signed in.
    public ImanageAccountDto? Account()
    {
        // The volatile state is read once, so the signed-in check and the account come from the
        // same decision even if SetServer swaps it meanwhile.
        ImanageConnection.ServerState state = _state;
        bool signedIn = SignedIn(state);

        // Null only when the setting is blank and no refresh token is stored for the server.
        if (!state.Configured && !signedIn)
        {
            return null;
        }

        // A refused address shows its masked form and is never reported as signed in, whatever
        // tokens are stored.
        return state.Refused is not null
            ? new ImanageAccountDto { Server = state.Shown ?? "", ServerLocked = ServerLocked, SignedIn = false,
                                      ServerNotHttps = true }
            : new ImanageAccountDto { Server = state.Server, ServerLocked = ServerLocked, SignedIn = signedIn };
    }

    // Signs in unless a valid token is cached; a cancelled sign-in is refused
    // as signInCancelled.
    public async Task SignInAsync()
    {
        // With cancelRefuses, closing the sign-in raises signInCancelled instead of the generic
        // failure from Failed.
        await TokenAsync(signIn: true, cancelRefuses: true).ConfigureAwait(false);
    }

    // Drops this server's tokens; the next pick signs in again.
    public void SignOut()
    {
        string server = _state.Server;
        _tokens.ClearTokenState(server, ClientId);
        Log.Info($"iManage: signed out of {server}");
    }

    // The document's bytes, without a picker or a sign-in window.
    public Task<byte[]> DownloadAsync(string documentId) => Reachable(() => Download(documentId));

    public Task<FolderProfile> FolderAsync(string folderId) => Reachable(async () =>
    {
        // The id is checked before a token is fetched, so a malformed id fails without any network
        // call. Upload, Download and List do the same.
        string library = ImanageDocumentId.LibraryOf(folderId) ?? throw new ImanageException($"not an iManage folder id: {folderId}");

        (string fresh, string server) = await TokenAsync(signIn: false).ConfigureAwait(false);
        ImanageResponse<FolderProfile> response = await _rest.GetFolderAsync(fresh, server, library, folderId).ConfigureAwait(false);

        if (response is not ImanageSuccess<FolderProfile> success)
        {
            throw Failed($"reading folder {folderId}", response);
        }

        return success.Result;
    });

    // The documents in a container, read from the server, and with
    // includeSubfolders those of its subfolders too.
    public Task<IReadOnlyList<ImanageListedDocument>> ListAsync(string container, bool isWorkspace,
        bool includeSubfolders) =>
        Reachable<IReadOnlyList<ImanageListedDocument>>(() => List(container, isWorkspace, includeSubfolders));

    // A new document in the folder; returns its id.
    public Task<string> UploadAsync(string folder, string fileName, string path, CancellationToken ct) =>
        Reachable(() => Upload(folder, path, fileName,
            (token, server, library, profile, staged) =>
                _rest.PostDocumentAsync(token, server, library, folder, profile, staged, ct)));

    // A new version of the document; returns its id.
    public Task<string> UploadVersionAsync(string documentId, string fileName, string path, CancellationToken ct) =>
        Reachable(() => Upload(documentId, path, fileName,
            (token, server, library, profile, staged) =>
                _rest.PostVersionAsync(token, server, library, documentId, profile, staged, ct)));

    // The file goes up from a private copy named as the upload, with the
    // characters a file name cannot carry replaced; the copy is removed after.
    private async Task<string> Upload(string to, string path, string fileName,
        Func<string, string, string, string, string, Task<ImanageResponse<ImanageSimplifiedDocument>>> post)
    {
        string library = ImanageDocumentId.LibraryOf(to) ?? throw new ImanageException($"not an iManage id: {to}");

        (string token, string server) = await TokenAsync(signIn: false).ConfigureAwait(false);

        // A fresh folder per upload keeps concurrent uploads of the same name apart. It also means
        // File.Copy, which does not overwrite, never meets an existing copy.
        string folder = Path.Combine(Path.GetTempPath(), "Lornetec Bind", "upload", Guid.NewGuid().ToString("N"));
        // Where ':' is not allowed in file names, "a:b.docx" is staged as "a-b.docx".
        string staged = Path.Combine(folder,
            string.Concat(fileName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '-' : c)));

        try
        {
            Directory.CreateDirectory(folder);
            File.Copy(path, staged);

            // The name and extension come from fileName, not the staged copy. "Brief v2.docx"
            // gives "Brief v2" and "docx".
            string profile = ImanageUploadProfileBuilder.BuildMinimalProfileJson(staged,
                Path.GetFileNameWithoutExtension(fileName), Path.GetExtension(fileName).TrimStart('.'), null);

            ImanageResponse<ImanageSimplifiedDocument> response =
                await post(token, server, library, profile, staged).ConfigureAwait(false);

            // A success whose id is null or empty is treated as a failure.
            if (response is not ImanageSuccess<ImanageSimplifiedDocument> { Result.Id: { Length: > 0 } id })
            {
                throw Failed($"upload to {to}", response);
            }

            Log.Info($"iManage: uploaded a {Path.GetExtension(fileName)} to {to} as {id}");
            return id;
        }
        finally
        {
            // Cleanup failures are logged, not thrown, so they never replace the upload's result
            // or its exception. If the folder was never created, there is nothing to remove.
            try
            {
                if (Directory.Exists(folder))
                {
                    File.Delete(staged);
                    Directory.Delete(folder);
                }
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                Log.Warn($"iManage: an upload copy not removed\n{FailureCause.Of(e)}");
            }
        }
    }

    // The network failing, as one ImanageException.
    private static async Task<T> Reachable<T>(Func<Task<T>> call)
    {
        // HttpClient timeouts surface as TaskCanceledException, so they count as unreachable too.
        // An ImanageException thrown inside passes through unchanged.
        try
        {
            return await call().ConfigureAwait(false);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or IOException)
        {
            Log.Warn($"iManage unreachable\n{FailureCause.Of(e)}");
            throw new ImanageException($"iManage unreachable: {e.Message}");
        }
    }

    // Downloaded to a temporary file, read, then removed.
    private async Task<byte[]> Download(string documentId)
    {
        string library = ImanageDocumentId.LibraryOf(documentId) ?? throw new ImanageException($"not an iManage document id: {documentId}");

        (string token, string server) = await TokenAsync(signIn: false).ConfigureAwait(false);

        // The file gets a random name in the temp folder. The finally removes it whether or not
        // the download succeeded, and File.Delete does nothing if the file was never written.
        string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        try
        {
            ImanageResponse response =
                await _rest.GetDocumentAsync(token, server, documentId, library, temp).ConfigureAwait(false);

            if (response is not ImanageSuccess)
            {
                throw Failed($"download of {documentId}", response);
            }

            return await File.ReadAllBytesAsync(temp).ConfigureAwait(false);
        }
        finally
        {
            File.Delete(temp);
        }
    }

    private async Task<IReadOnlyList<ImanageListedDocument>> List(string container, bool isWorkspace,
        bool includeSubfolders)
    {
        string library = ImanageDocumentId.LibraryOf(container) ?? throw new ImanageException($"not an iManage container id: {container}");

        (string token, string server) = await TokenAsync(signIn: false).ConfigureAwait(false);

        // A workspace is listed through the folders among its children; any
        // other container is listed itself.
        List<string> folders;

        if (isWorkspace)
        {
            folders = Listed(await _rest.GetWorkspaceChildrenPagedAsync(token, server, library, container).ConfigureAwait(false), container)
                .Where(TakesDocuments)
                .Select(static c => c.Id)
                .ToList();
        }
        else
        {
            folders = new List<string> { container };
        }

        List<ImanageListedDocument> documents = [];

        // A document filed in more than one folder is listed once.
        HashSet<string> ids = new(StringComparer.Ordinal);
        int refiled = 0;

        // The worklist grows inside the loop, so it is walked by index, and folders.Count is read
        // again each pass. A foreach would throw once subfolders are added.
        for (int index = 0; index < folders.Count; index++)
        {
            ImanageResponse<SearchResult[]> response =
                await _rest.GetFolderDocumentsPagedAsync(token, server, library, folders[index]).ConfigureAwait(false);

            List<ImanageListedDocument> filed = Listed(response, folders[index])
                .Select(d => new ImanageListedDocument(
                    // An id without a '.' is built from the library and the
                    // document and version numbers.
                    d.Id.Contains('.')
                        ? d.Id
                        : ImanageDocumentId.Of(library, d.DocumentNumber.ToString(CultureInfo.InvariantCulture),
                            d.Version.ToString(CultureInfo.InvariantCulture)),
                    // The name, with the extension when one is given.
                    string.IsNullOrEmpty(d.Extension) ? d.Name : $"{d.Name}.{d.Extension}",
                    string.IsNullOrEmpty(d.EditDate) ? null : d.EditDate))
                .ToList();

            // ids.Add is false for an id already seen, in this folder or an earlier one, and
            // ToList runs it once per document. With 5 filed and 2 already seen, this gives 3 new
            // hits and adds 2 to refiled.
            List<ImanageListedDocument> newHits = filed.Where(d => ids.Add(d.Id)).ToList();
            refiled += filed.Count - newHits.Count;
            documents.AddRange(newHits);

            // The folder's own subfolders join the worklist, each once.
            int subfolders = 0;

            if (includeSubfolders)
            {
                // Except drops ids already on the worklist and repeats among the children. A
                // folder reached twice, or folders that lead back to each other, are read once,
                // and the walk ends.
                List<string> children = Listed(await _rest.GetFolderChildrenPagedAsync(token, server, library, folders[index]).ConfigureAwait(false), folders[index])
                    .Where(TakesDocuments)
                    .Select(static c => c.Id)
                    .Except(folders)
                    .ToList();

                subfolders = children.Count;
                folders.AddRange(children);
            }

            // filed.Count includes documents already listed from earlier folders.
            Log.Info($"iManage folder {folders[index]}: {filed.Count} documents{(includeSubfolders ? $", {subfolders} subfolders" : "")}");
        }

        // folders.Count here is every folder read, including the subfolders that were walked.
        Log.Info($"iManage listing {container}: {documents.Count} documents in {folders.Count} folders; subfolders {(includeSubfolders ? "walked" : "not walked (Folders add their subfolders is off)")}" +
                    (refiled > 0 ? $"; {refiled} filed in more than one folder, listed once" : ""));

        return documents;
    }

    // A child the listing reads the contents of: one that takes documents,
    // whose workspace type is neither "document" nor "email", and whose id is
    // the folder form (no '.').
    private static bool TakesDocuments(WorkspaceChildInfo child) =>
        child.TakesDocuments &&
        child.WsType?.Contains("document", StringComparison.OrdinalIgnoreCase) != true &&
        child.WsType?.Contains("email", StringComparison.OrdinalIgnoreCase) != true &&
        !child.Id.Contains('.');

    // An access token for the configured server and the server itself. A
    // refused address throws its reason; without a valid token, signIn false
    // throws, and signIn true opens iManage's sign-in.
    private async Task<(string Token, string Server)> TokenAsync(bool signIn, bool cancelRefuses = false)
    {
        (string server, _, _, string? refused) = _state;

        // Server and refused come from one read of _state, so a refusal is never paired with
        // another decision's address.
        if (refused is not null)
        {
            throw new ImanageException(refused);
        }

        ImanageResponse<string> cached = await _tokens.GetValidAccessTokenAsync(server, ClientId).ConfigureAwait(false);

        switch (cached)
        {
            case ImanageSuccess<string> cachedToken:
                return (cachedToken.Result, server);

            // Only a refusal drops the tokens: the network failing is
            // transient, and the next read tries it again.
            case ImanageFailure { ErrorMessage: var message } when RefreshRefused.IsMatch(message):
                _tokens.ClearTokenState(server, ClientId);
                break;
        }

        if (!signIn)
        {
            // After a refusal has cleared the tokens, no refresh token is left, so the message
            // asks for a new sign-in. A refresh token still stored means the refresh failed on the
            // network.
            throw new ImanageException(_store.TryGetRefreshToken(server, ClientId, out _)
                ? "iManage unreachable: could not refresh the sign-in"
                : "signInRequired: add from iManage to sign in again");
        }

        Log.Info($"iManage: no cached sign-in for {server}; opening iManage's sign-in");

        // The sign-in runs on a threadpool thread.
        ImanageResponse<ImanageTokenBundle> login = await Task.Run(() => _oauth.InteractiveLogin(server, ClientId))
            .ConfigureAwait(false);

        // Without cancelRefuses, a cancel falls through to Failed and is reported as a cancelled
        // sign-in.
        if (cancelRefuses && login is ImanageCancel)
        {
            throw new BindQueryException("signInCancelled", null);
        }

        if (login is not ImanageSuccess<ImanageTokenBundle> bundle)
        {
            throw Failed("sign-in", login);
        }

        // The bundle is stored before returning, so the next call finds the token cached and does
        // not open the sign-in again.
        _tokens.SetTokenBundle(server, ClientId, bundle.Result);

        return (bundle.Result.AccessToken, server);
    }

    // A list's result or the call's own failure; a cancel has no page.
    private static T[] Listed<T>(ImanageResponse<T[]> response, string container) => response is ImanageSuccess<T[]> success
        ? success.Result
        : throw Failed($"listing {container}", response);

    // Logged with the failure's HTTP detail, then returned for the caller to
    // throw carrying only the message.
    private static ImanageException Failed(string what, object response)
    {
        // Anything other than an ImanageFailure, such as a cancel, is reported as "cancelled".
        string reason = response is ImanageFailure failure ? failure.ErrorMessage : "cancelled";

        Log.Warn(response is ImanageFailure rejected
            ? $"{"iManage"} {what} failed: HTTP {rejected.HttpStatus?.ToString(CultureInfo.InvariantCulture) ?? "none"}, code {rejected.ErrorCode ?? "none"}, call {rejected.Operation ?? "unnamed"}{(rejected.IsConnectionFailure ? ", connection" : "")}"
            : $"{"iManage"} {what} cancelled");

        // The status, code and call name go to the log only, and the message carries just the
        // reason. It is returned rather than thrown, so callers write throw Failed(...) and each
        // switch arm visibly ends.
        return new ImanageException($"{"iManage"} {what} failed: {reason}");
    }

    /// <summary>
    /// Shown is the masked address and is set only when the address is refused. Refused is null for
    /// an accepted address.
    /// </summary>
    private sealed record ServerState(string Server, bool Configured, string? Shown, string? Refused);
}
