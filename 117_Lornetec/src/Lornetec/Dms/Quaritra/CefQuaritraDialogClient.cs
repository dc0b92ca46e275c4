/*
 * Runs Quaritra open, save and sign-in dialogs in an embedded CefSharp browser window. Each entry
 * point resolves a tenant URL and builds bootstrap HTML with QuaritraBootstrapBuilder, passing a
 * script that posts JSON back through CefSharp.PostMessage. That page is loaded under a fixed host
 * path on the tenant's origin. The dialog returns the posted messages, and only the last one is
 * mapped into a dialog result or an access token. Save also serves the local file's bytes at a
 * one-off URL on the same origin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lornetec.Culture;
using Lornetec.Dms.CefDialogs;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.Quaritra.Rest;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Quaritra;

public sealed class CefQuaritraDialogClient : IQuaritraDialogClient
{
    /// <summary>
    /// Used by Open whenever the constructor gets no extension list.
    /// </summary>
    private static readonly string[] DefaultSupportedExtensions =
    {
        "doc", "docx", "pdf", "ppt", "pptx", "xls", "xlsx", "rtf", "txt"
    };

    /// <summary>
    /// Invoked on every Open or Save call, so a changed configuration applies without building a
    /// new client.
    /// </summary>
    private readonly Func<string?> _tenantUrl;
    private readonly IReadOnlyCollection<string> _supportedExtensions;

    public CefQuaritraDialogClient(Func<string?> tenantUrl, IReadOnlyCollection<string>? supportedExtensions = null)
    {
        _tenantUrl = tenantUrl;
        // Only null falls back to the defaults; an empty collection is kept as given.
        _supportedExtensions = supportedExtensions ?? DefaultSupportedExtensions;
    }

    public QuaritraDialogResult Open()
    {
        // Throws InputFileException when the configured URL is null or cannot be normalized.
        Uri tenant = GetTenant();
        string bootstrapHtml = BuildOpenHtml(tenant);
        return ShowBootstrapDialog(tenant, bootstrapHtml, Shared.Quaritra_Dialog_OpenHeader);
    }

    public QuaritraDialogResult Save(string filePath, string fileName)
    {
        Uri tenant = GetTenant();
        var outputOrigin = new Uri(GetTenantOrigin(tenant), "/__lornetec-quaritra-output/" + Guid.NewGuid().ToString("N"));
        // The whole file is read into memory before the dialog appears, so read errors surface
        // before any window opens.
        var outputResource = new CefDialogResource(outputOrigin, File.ReadAllBytes(filePath), "application/octet-stream");
        string bootstrapHtml = QuaritraBootstrapBuilder.BuildSave(
            tenant,
            Shared.Quaritra_Dialog_SaveTitle,
            fileName,
            outputOrigin,
            "CefSharp.PostMessage(json);",
            includeCredentials: false,
            allowLocalDevelopmentHosts: false);
        return ShowBootstrapDialog(tenant, bootstrapHtml, Shared.Quaritra_Dialog_SaveHeader, new[] { outputResource });
    }

    /// <summary>
    /// Uses the given URL directly rather than the configured one, and returns null when the dialog
    /// posts nothing.
    /// </summary>
    public static QuaritraAccessToken? AcquireToken(Uri tenantUrl)
    {
        string bootstrapHtml = QuaritraBootstrapBuilder.BuildSignIn(
            tenantUrl,
            Shared.Quaritra_Dialog_OpenTitle,
            "CefSharp.PostMessage(json);");
        IReadOnlyList<JObject> messages = ShowBootstrapDialogMessages(tenantUrl, bootstrapHtml, Shared.Quaritra_Dialog_SignInHeader);
        return SignedInToken(messages, tenantUrl);
    }
    /// <summary>
    /// Resolves the sign-in dialog's last message into an access token. Throws
    /// <see cref="QuaritraTokenUnreadableException"/> when that message reports "no-token"
    /// and no access token could be read from it.
    /// </summary>
    internal static QuaritraAccessToken? SignedInToken(IReadOnlyList<JObject> messages, Uri tenantUrl)
    {
        if (messages.Count == 0)
            return null;
        JObject envelope = messages[messages.Count - 1];
        QuaritraAccessToken? typedToken = QuaritraResultMapper.ReadAccessToken(envelope, tenantUrl);
        if (typedToken != null)
            return typedToken;
        // Any other last message, such as "error", yields null instead of an exception.
        if (envelope["type"]?.Value<string>() != "no-token")
            return null;
        throw new QuaritraTokenUnreadableException(tenantUrl);
    }

    internal string BuildOpenHtml(Uri tenant)
        => QuaritraBootstrapBuilder.BuildOpen(
            tenant,
            Shared.Quaritra_Dialog_OpenTitle,
            string.Empty,
            _supportedExtensions,
            "CefSharp.PostMessage(json);",
            includeCredentials: false,
            allowLocalDevelopmentHosts: true);

    private Uri GetTenant()
    {
        string? configuredUrl = _tenantUrl();
        return QuaritraTenantUrl.TryNormalize(configuredUrl)
            ?? throw new InputFileException(Shared.Quaritra_TenantUrlNotConfigured);
    }

    private static QuaritraDialogResult ShowBootstrapDialog(
        Uri tenant, string bootstrapHtml, string title, IReadOnlyList<CefDialogResource>? resources = null)
    {
        IReadOnlyList<JObject> messages = ShowBootstrapDialogMessages(tenant, bootstrapHtml, title, resources);
        // Closing with no posted message is reported as Cancelled with no files.
        return messages.Count == 0
            ? new QuaritraDialogResult(QuaritraDialogStatus.Cancelled, Array.Empty<QuaritraFileDescriptor>(), null, null)
            : QuaritraResultMapper.MapEnvelope(messages[messages.Count - 1], tenant);
    }

    private static IReadOnlyList<JObject> ShowBootstrapDialogMessages(
        Uri tenant, string bootstrapHtml, string title, IReadOnlyList<CefDialogResource>? resources = null)
    {
        Uri tenantOrigin = GetTenantOrigin(tenant);
        // The bootstrap page is given this address so it shares the tenant's origin, the same
        // origin the policy below is built with.
        var hostOrigin = new Uri(tenantOrigin, "/__lornetec-quaritra-host");
        // The same set is passed twice to the policy, with "cancel" kept in a separate set.
        var terminalMessages = new HashSet<string>(StringComparer.Ordinal) { "completed", "error", "signed-in", "no-token" };
        var messagePolicy = new CefDialogMessagePolicy(
            tenantOrigin,
            terminalMessages,
            terminalMessages,
            new HashSet<string>(StringComparer.Ordinal) { "cancel" });
        CefDialogContent content = CefDialogContent.LoadHtml(bootstrapHtml, hostOrigin, resources);
        return CefDialogHost.ShowDialog(content, title, messagePolicy);
    }

    private static Uri GetTenantOrigin(Uri tenant)
        => new Uri(tenant.GetLeftPart(UriPartial.Authority));
}
