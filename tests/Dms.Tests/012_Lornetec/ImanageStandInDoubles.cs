/*
 * These are in-memory doubles for the iManage flow. An endpoint store starts with one server URL.
 * A refresh-token store is keyed by ImanageTokenKey.Normalize of endpoint and client id. A picker
 * double lists one folder through the real REST client and returns the document with the given
 * name. Both stores keep their state only for the life of the instance. The picker supports
 * single-file selection only and throws NotSupportedException for every other operation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Auth;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.Imanage.Rest;
using Lornetec.Dms.Imanage.Tools;

namespace Lornetec.Dms.Tests;

/// <summary>The endpoint setting (what the registry store holds on Windows), kept in memory.</summary>
internal sealed class MemoryImanageEndpointStore(Uri serverUrl) : IImanageEndpointStore
{
    /// <summary>
    /// Seeded with the constructor's URL as the only user endpoint; SaveUserEndpoints replaces the
    /// whole list rather than adding to it.
    /// </summary>
    private List<Uri> userEndpoints = new() { serverUrl };
    /// <summary>
    /// Null until SetSelectedEndpoint is called. No policy or legacy endpoint is offered, so the
    /// user list is the only source of servers.
    /// </summary>
    private Uri? selected;

    public bool IsPolicyEnforced => false;
    public IReadOnlyList<Uri> GetPolicyEndpoints() => Array.Empty<Uri>();
    public Uri? GetLegacyLocalEndpoint() => null;
    public IReadOnlyList<Uri> GetUserEndpoints() => userEndpoints;
    public void SaveUserEndpoints(IEnumerable<Uri> urls) => userEndpoints = urls.ToList();
    public Uri? GetSelectedEndpoint() => selected;
    public void SetSelectedEndpoint(Uri url) => selected = url;
    public Uri DefaultCloudUrl => new("https://cloudimanage.com");
}

/// <summary>The refresh-token store (DPAPI files on Windows), kept in memory.</summary>
internal sealed class MemoryImanageTokenStore : IImanageTokenStore
{
    /// <summary>
    /// All three operations key through ImanageTokenKey.Normalize, so a save, a lookup and a
    /// removal for the same endpoint and client id reach one entry.
    /// </summary>
    private readonly Dictionary<string, string> tokens = new();

    public bool TryGetRefreshToken(string endpointUrl, string clientId, [MaybeNullWhen(false)] out ImanageStoredRefreshToken token)
    {
        // Only the token text is stored, so SavedAtUtc is set to the time of each read, not the
        // time of the save.
        token = tokens.TryGetValue(ImanageTokenKey.Normalize(endpointUrl, clientId), out string? refresh)
            ? new ImanageStoredRefreshToken { RefreshToken = refresh, SavedAtUtc = DateTimeOffset.UtcNow }
            : null;
        return token != null;
    }

    /// <summary>
    /// The indexer overwrites any token already saved under the same key.
    /// </summary>
    public void SaveRefreshToken(string endpointUrl, string clientId, string refreshToken) =>
        tokens[ImanageTokenKey.Normalize(endpointUrl, clientId)] = refreshToken;

    /// <summary>
    /// Removing a key that is not present is a no-op, as Dictionary.Remove returns false without
    /// throwing.
    /// </summary>
    public void RemoveRefreshToken(string endpointUrl, string clientId) =>
        tokens.Remove(ImanageTokenKey.Normalize(endpointUrl, clientId));
}

/// <summary>
/// Plays the user in the iManage picker: lists one folder through the REST client and picks the
/// document with the given name.
/// </summary>
internal sealed class FolderPickingDialogTools(string library, string folder, string documentName, string extension) : IImanageDialogTools
{
    /// <summary>
    /// This blocks on the async folder listing. A failed listing passes through retyped. No exact
    /// name match returns a cancel response, as if the user closed the picker. A match becomes a
    /// descriptor with the given extension appended.
    /// </summary>
    public ImanageResponse<ImanageFileDescriptor> SelectFile(ImanageRestClient restClient, string accessToken, string endpointUrl, string appId)
    {
        ImanageResponse<WorkspaceChildInfo[]> listing =
            restClient.GetFolderDocumentsAsync(accessToken, endpointUrl, library, folder).GetAwaiter().GetResult();
        // The pattern both checks for success and binds the children. Any other response is
        // treated as an ImanageFailure and cast.
        if (listing is not ImanageSuccess<WorkspaceChildInfo[]> { Result: var children })
            return ((ImanageFailure)listing).As<ImanageFileDescriptor>();

        // Names are compared exactly and case-sensitively, without an extension, and the first
        // match wins.
        WorkspaceChildInfo? child = children.FirstOrDefault(c => c.Name == documentName);
        if (child is null)
            return ImanageResponse.Cancel<ImanageFileDescriptor>();

        // Ids read "LIBRARY!number.version".
        string[] numberAndVersion = child.Id.Split('!')[1].Split('.');
        // For example, "STANDIN!12.1" splits on '!' to "12.1", then on '.' to number 12 and
        // version 1. With name "Contract" and extension "docx" the descriptor is named
        // "Contract.docx". The invariant culture keeps the number parsing independent of the
        // machine locale.
        return ImanageResponse.Success(ImanageFileDescriptor.FromRestDocument(
            $"{child.Name}.{extension}",
            library,
            long.Parse(numberAndVersion[0], CultureInfo.InvariantCulture),
            long.Parse(numberAndVersion[1], CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// Only single-file picking is played; multi-select, uploads and folder picking throw
    /// NotSupportedException.
    /// </summary>
    public ImanageResponse<IEnumerable<ImanageFileDescriptor>> SelectFiles(ImanageRestClient restClient, string accessToken, string endpointUrl, string appId) =>
        throw new NotSupportedException();

    public ImanageResponse<ImanageSimplifiedDocument> UploadFile(ImanageRestClient restClient, string accessToken, string endpointUrl, string appId, string localFilePath, string fileName, string? initialFolder = null) =>
        throw new NotSupportedException();

    public ImanageResponse<ImanageSimplifiedDocument> UploadFileAsNewVersion(ImanageRestClient restClient, string accessToken, string endpointUrl, string appId, string localFilePath) =>
        throw new NotSupportedException();

    public ImanageResponse<(string libraryId, string folderId)> PickFolder(ImanageRestClient restClient, string accessToken, string endpointUrl, string appId, string? startFolder = null) =>
        throw new NotSupportedException();

    public ImanageResponse<ImanageSimplifiedDocument> UploadFileToFolderSilent(ImanageRestClient restClient, string accessToken, string endpointUrl, string appId, string libraryId, string folderId, string localFilePath, string fileName) =>
        throw new NotSupportedException();
}
