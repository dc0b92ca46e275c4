using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Quaritra;

/// <summary>
/// Builds the bootstrap page a Renvobex 365 dialog shows. The page is served in place of
/// <c>/__lornetec-quaritra-host</c> on the tenant's origin; it embeds the hub's dialog for the
/// action (open, save or sign-in) and relays every message the hub posts back to the host through
/// the caller's transport script, which reads the message from a variable named <c>json</c>.
/// For a save, the file is fetched from the one-time output resource and handed to the hub.
/// </summary>
public static class QuaritraBootstrapBuilder
{
    /// <summary>The hub route the embedded dialog is loaded from, relative to the tenant origin.</summary>
    private const string HubDialogPath = "/dialogs/lornetec";

    /// <summary>Message type the hub posts when the user has signed in.</summary>
    private const string SignedInMessageType = "signed-in";

    /// <summary>Message type the hub posts when the user has signed out.</summary>
    private const string SignedOutMessageType = "signed-out";

    /// <summary>
    /// The message types the page relays to report sign-in status (signed in or signed out); they
    /// are a separate signal from the dialog's outcome.
    /// </summary>
    public static readonly IReadOnlyList<string> SignInMessageTypes = new[] { SignedInMessageType, SignedOutMessageType };

    /// <summary>
    /// True when a relayed message of <paramref name="messageType"/> reports a sign-in, false when it
    /// reports a sign-out, and null when it is not a sign-in status message.
    /// </summary>
    public static bool? SignedInReportedBy(string? messageType)
        => messageType switch
        {
            SignedInMessageType => true,
            SignedOutMessageType => false,
            _ => null,
        };

    public static string BuildOpen(
        Uri tenant,
        string title,
        string fileName,
        IReadOnlyCollection<string> supportedExtensions,
        string transportScript,
        bool includeCredentials = false,
        bool allowLocalDevelopmentHosts = false)
    {
        var config = BaseConfig("open", tenant, includeCredentials, allowLocalDevelopmentHosts);
        config["fileName"] = fileName ?? string.Empty;
        // Extensions go to the hub without leading dots and lower-cased, e.g. ".DOCX" becomes "docx".
        config["extensions"] = new JArray(supportedExtensions
            .Select(e => e.TrimStart('.').ToLowerInvariant())
            .Where(e => e.Length > 0)
            .Distinct(StringComparer.Ordinal));
        return BuildPage(title, config, transportScript);
    }

    public static string BuildSave(
        Uri tenant,
        string title,
        string fileName,
        Uri outputResource,
        string transportScript,
        bool includeCredentials = false,
        bool allowLocalDevelopmentHosts = false)
    {
        var config = BaseConfig("save", tenant, includeCredentials, allowLocalDevelopmentHosts);
        config["fileName"] = fileName ?? string.Empty;
        config["outputUrl"] = outputResource.AbsoluteUri;
        return BuildPage(title, config, transportScript);
    }

    public static string BuildSignIn(Uri tenant, string title, string transportScript)
    {
        var config = BaseConfig("sign-in", tenant, includeCredentials: false, allowLocalDevelopmentHosts: false);
        return BuildPage(title, config, transportScript);
    }

    private static JObject BaseConfig(string action, Uri tenant, bool includeCredentials, bool allowLocalDevelopmentHosts)
    {
        string origin = tenant.GetLeftPart(UriPartial.Authority);
        return new JObject
        {
            ["action"] = action,
            ["tenantOrigin"] = origin,
            ["hubUrl"] = origin + HubDialogPath + "?action=" + Uri.EscapeDataString(action) + "&embedded=1",
            ["includeCredentials"] = includeCredentials,
            ["allowLocalDevelopmentHosts"] = allowLocalDevelopmentHosts,
        };
    }

    private static string BuildPage(string title, JObject config, string transportScript)
    {
        // "</" is escaped so no value can close the script element early.
        string configJson = config.ToString(Formatting.None).Replace("</", "<\\/");
        return "<!DOCTYPE html>\n"
            + "<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title) + "</title>\n"
            + "<style>html,body{margin:0;padding:0;height:100%;overflow:hidden}iframe{border:0;width:100%;height:100%}</style>\n"
            + "</head><body>\n"
            + "<iframe id=\"hub\" title=\"" + WebUtility.HtmlEncode(title) + "\"></iframe>\n"
            + "<script>\n"
            + "(function () {\n"
            + "  var config = " + configJson + ";\n"
            + "  function send(message) {\n"
            + "    var json = JSON.stringify(message);\n"
            + "    " + transportScript + "\n"
            + "  }\n"
            + "  function trusted(origin) {\n"
            + "    if (origin === config.tenantOrigin) return true;\n"
            + "    if (!config.allowLocalDevelopmentHosts) return false;\n"
            + "    try { var host = new URL(origin).hostname; return host === 'localhost' || host === '127.0.0.1'; }\n"
            + "    catch (e) { return false; }\n"
            + "  }\n"
            + "  function request(target, origin) {\n"
            + "    var message = { type: config.action, fileName: config.fileName || '', extensions: config.extensions || [] };\n"
            + "    if (config.action !== 'save') { target.postMessage(message, origin); return; }\n"
            + "    fetch(config.outputUrl, { credentials: config.includeCredentials ? 'include' : 'same-origin' })\n"
            + "      .then(function (response) { if (!response.ok) throw new Error('Output file unavailable (' + response.status + ')'); return response.arrayBuffer(); })\n"
            + "      .then(function (content) { message.content = content; target.postMessage(message, origin, [content]); })\n"
            + "      .catch(function (error) { send({ type: 'error', message: String(error && error.message || error) }); });\n"
            + "  }\n"
            + "  window.addEventListener('message', function (event) {\n"
            + "    if (!trusted(event.origin)) return;\n"
            + "    var data = event.data;\n"
            + "    if (typeof data === 'string') { try { data = JSON.parse(data); } catch (e) { return; } }\n"
            + "    if (!data || typeof data.type !== 'string') return;\n"
            + "    if (data.type === 'ready') { request(event.source, event.origin); return; }\n"
            + "    send(data);\n"
            + "  });\n"
            + "  document.getElementById('hub').src = config.hubUrl;\n"
            + "})();\n"
            + "</script>\n"
            + "</body></html>\n";
    }
}
