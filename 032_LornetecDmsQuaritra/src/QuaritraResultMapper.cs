using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Quaritra;

/// <summary>
/// Interprets the raw JSON of an Renvobex 365 action response and turns it into the SDK's own types.
/// </summary>
public static class QuaritraResultMapper
{
    /// <summary>
    /// The name given to a document when Renvobex supplies neither a name nor a usable URL.
    /// </summary>
    internal const string UnnamedDocument = "QuaritraDocument";

    private static readonly ILog LOGGER = LogManager.GetLogger(typeof(QuaritraResultMapper));

    /// <summary>
    /// Interprets the envelope Renvobex resolved an action with. <c>"cancel"</c> means the user dismissed the
    /// dialog; <c>"error"</c> carries its reason under <c>message</c> or <c>result.errorMessage</c>; anything
    /// else is a success whose files are read from <c>result</c>.
    /// </summary>
    /// <param name="envelope">The envelope resolved to an object.</param>
    /// <param name="tenantUrl">The caller's tenant, inlined into every descriptor so later calls can use it.</param>
    public static QuaritraDialogResult MapEnvelope(JObject envelope, Uri tenantUrl)
    {
        // A missing or non-string "type" is neither "cancel" nor "error", so the envelope is read
        // as a success.
        string? type = envelope["type"]?.Value<string>();

        if (type == "cancel")
        {
            return new QuaritraDialogResult(
                QuaritraDialogStatus.Cancelled,
                Files: Array.Empty<QuaritraFileDescriptor>());
        }

        if (type == "error")
        {
            return new QuaritraDialogResult(
                QuaritraDialogStatus.Failed,
                Files: Array.Empty<QuaritraFileDescriptor>(),
                ErrorMessage: envelope["message"]?.Value<string>() ?? envelope["result"]?["errorMessage"]?.Value<string>());
        }

        // The cases are tried in order. A "result" object holding one of these arrays is read as a
        // list of entries, and only an object with none of them is read as a single file. Array
        // elements that are not objects are skipped.
        IEnumerable<JObject> candidates = envelope["result"] switch
        {
            // a plural pick result
            JArray selection => selection.Children<JObject>(),
            JObject root when root["fileLocations"] is JArray fileLocations => fileLocations.Children<JObject>(),
            JObject root when root["files"] is JArray files => files.Children<JObject>(),
            JObject root when root["selected"] is JArray selected => selected.Children<JObject>(),
            JObject root when root["items"] is JArray items => items.Children<JObject>(),
            JObject single => new[] { single }.AsEnumerable(),
            _ => Enumerable.Empty<JObject>()
        };

        return new QuaritraDialogResult(
            QuaritraDialogStatus.Succeeded,
            Files: candidates.Select(candidate => MapDescriptor(candidate, tenantUrl)).ToArray(),
            AccessToken: ReadAccessToken(envelope, tenantUrl));
    }

    /// <summary>
    /// Reads the JWT from <c>accessToken.token</c> and its seconds-granularity Unix expiry from
    /// <c>accessToken.expiresOn</c>. Null when either is missing.
    /// </summary>
    public static QuaritraAccessToken? ReadAccessToken(JObject envelope, Uri tenantUrl)
    {
        // Only logged, so a scan section never changes the token that is returned.
        if (envelope["signInTokenScan"] is JObject scan)
        {
            LOGGER.Info(
                $"Renvobex 365 sign-in token scan: {scan.ToString(Formatting.None)}");
        }

        JObject? accessToken = envelope["accessToken"] as JObject;
        string? jwt = accessToken?["token"]?.Value<string>();
        // "expiresOn" is in whole seconds since the Unix epoch, so 1700000000 becomes 2023-11-14
        // 22:13:20 UTC.
        long? expiry = accessToken?["expiresOn"]?.Value<long?>();

        // A blank token or a missing expiry gives no token at all, never one that is only partly
        // filled.
        return !string.IsNullOrWhiteSpace(jwt) && expiry is { } unix
            ? new QuaritraAccessToken(tenantUrl, jwt, DateTimeOffset.FromUnixTimeSeconds(unix))
            : null;
    }

    /// <summary>
    /// Builds one descriptor out of one file entry. The descriptor may be wrapped under <c>fileLocation</c>;
    /// a copy of it, with the tenant URL added, is kept alongside the original payload. The name is taken from
    /// <c>name</c>, <c>fileName</c> or the last segment of <c>url</c>, in that order, and
    /// <c>fileExtension</c> is appended when the name does not already end with it.
    /// </summary>
    public static QuaritraFileDescriptor MapDescriptor(JObject payload, Uri tenantUrl)
    {
        JObject descriptor = payload["fileLocation"] as JObject ?? payload;
        // The clone leaves the caller's payload untouched while the tenant URL is added.
        JObject result = (JObject)descriptor.DeepClone();
        result["tenantUrl"] = tenantUrl.AbsoluteUri.TrimEnd('/');

        string name = EnsureExtension(
            Field("name") ?? Field("fileName") ?? FileNameFromUrl(Field("url")) ?? UnnamedDocument,
            Field("fileExtension"));

        if (System.IO.Path.GetExtension(name).Length == 0)
        {
            LOGGER.Warn(
                $"Renvobex 365 supplied no file extension for '{name}'; its format may not be detected.");
        }

        return new QuaritraFileDescriptor(FileName.Parse(name), payload, result);

        // Fields on the outer payload win over those in the unwrapped "fileLocation" copy.
        string? Field(string field) => payload[field]?.Value<string>() ?? result[field]?.Value<string>();
    }

    /// <summary>
    /// The last segment of <paramref name="url"/> when it is an absolute URL with one, percent-decoded. Null
    /// when it is not absolute or its last segment is absent or not a valid file name.
    /// </summary>
    private static string? FileNameFromUrl(string? url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? parsed) || parsed.Segments.Length == 0)
        {
            return null;
        }

        string[] segments = parsed.Segments;
        string last = Uri.UnescapeDataString(segments[segments.Length - 1]).Trim('/').Trim();

        return last.Length == 0 || last.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0
            ? null
            : last;
    }

    /// <summary>
    /// Appends <paramref name="extension"/>, lower-cased and with a leading dot, unless the name already ends
    /// with it.
    /// </summary>
    private static string EnsureExtension(string name, string? extension)
    {
        if (string.IsNullOrWhiteSpace(extension))
        {
            return name;
        }

        // For example, " .PDF" becomes ".pdf". The comparison ignores case, so "Report.PDF" is
        // left as it is.
        string suffix = "." + extension.Trim().TrimStart('.').ToLowerInvariant();

        return name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)
            ? name
            : name + suffix;
    }
}
