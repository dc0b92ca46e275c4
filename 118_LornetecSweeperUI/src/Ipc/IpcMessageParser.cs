using System;
using System.Collections.Generic;

namespace Lornetec.Sweeper.UI.Ipc;

public abstract record IpcMessage
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so the set of message kinds is
    /// closed.
    /// </summary>
    private IpcMessage() {}

    public sealed record Show : IpcMessage;

    public sealed record SilentLaunch : IpcMessage;

    public sealed record CleanRequest(
        CleanSource Source,
        IReadOnlyList<string> Tokens) : IpcMessage;
}

public static class IpcMessageParser
{
    public const string Scheme = "zalderex://";

    public static bool TryParse(string? uri, out IpcMessage? message, out string? error)
    {
        message = null;
        error = null;

        if (string.IsNullOrWhiteSpace(uri))
        {
            error = "empty URI";
            return false;
        }

        // The scheme match ignores case. Input without the scheme is first tried as a bare path,
        // and "wrong scheme" is reported only when that also fails.
        if (!uri.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
        {
            if (TryParseBareCleanPath(uri, out var bare))
            {
                message = bare;
                return true;
            }

            error = "wrong scheme";
            return false;
        }

        Uri parsed;
        try
        {
            parsed = new Uri(uri);
        }
        catch (UriFormatException ex)
        {
            error = "malformed URI: " + ex.Message;
            return false;
        }

        var host = parsed.Host.ToLowerInvariant();

        // An empty host with no query means Show. An empty host with a query falls through to the
        // default case and fails with an empty host name.
        if (host.Length == 0 && string.IsNullOrEmpty(parsed.Query))
        {
            message = new IpcMessage.Show();
            return true;
        }

        // The host was lowercased, so matching ignores case, but the error quotes the host as it
        // was written.
        switch (host)
        {
            case "show":
                message = new IpcMessage.Show();
                return true;

            case "silent":
                message = new IpcMessage.SilentLaunch();
                return true;

            case "clean":
                return ParseClean(parsed, out message, out error);

            default:
                error = "unsupported host '" + parsed.Host + "'";
                return false;
        }
    }

    private static bool ParseClean(Uri parsed, out IpcMessage? message, out string? error)
    {
        message = null;
        error = null;

        var q = ParseQuery(parsed.Query);

        // Source is required. When it repeats, only the first value counts, so
        // "source=local&source=imanage" gives Local.
        if (!q.TryGetValue("source", out var sourceValues)
            || sourceValues.Count == 0
            || string.IsNullOrEmpty(sourceValues[0]))
        {
            error = "missing 'source' parameter";
            return false;
        }

        if (!TryParseSource(sourceValues[0], out var source))
        {
            error = "unknown source '" + sourceValues[0] + "'";
            return false;
        }

        // Files may repeat and empty values are dropped. With no files parameter the request still
        // succeeds with an empty token list.
        var tokens = q.TryGetValue("files", out var filesValues)
            ? filesValues.FindAll(v => !string.IsNullOrEmpty(v)).ToArray()
            : Array.Empty<string>();

        message = new IpcMessage.CleanRequest(source, tokens);
        return true;
    }

    private static bool TryParseSource(string? value, out CleanSource source)
    {
        // A null value is treated as empty and hits the default case. That case still sets Local
        // but returns false, so only the return value shows success.
        switch ((value ?? string.Empty).ToLowerInvariant())
        {
            case "local":
                source = CleanSource.Local;
                return true;
            case "imanage":
                source = CleanSource.Imanage;
                return true;
            case "netdocuments":
                source = CleanSource.NetDocs;
                return true;
            case "quaritra":
                source = CleanSource.Quaritra;
                return true;
            default:
                source = CleanSource.Local;
                return false;
        }
    }

    private static bool TryParseBareCleanPath(string? uri, out IpcMessage.CleanRequest? message)
    {
        message = null;

        var trimmed = (uri ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(trimmed))
        {
            return false;
        }

        // Every non-empty piece must look like a path. "C:\a.docx; D:\b.docx" gives two tokens,
        // while "C:\a;b" fails on "b" and falls back to the whole string as one token, because it
        // starts with "C:\".
        var parts = trimmed.Split(';');
        if (parts.Length > 1)
        {
            var many = new List<string>(parts.Length);
            var manyShape = true;

            foreach (var p in parts)
            {
                var t = p.Trim();
                if (string.IsNullOrEmpty(t))
                {
                    continue;
                }

                if (!LooksLikeFilesystemPath(t))
                {
                    manyShape = false;
                    break;
                }

                many.Add(t);
            }

            if (manyShape && many.Count > 0)
            {
                message = new IpcMessage.CleanRequest(CleanSource.Local, many);
                return true;
            }
        }

        if (!LooksLikeFilesystemPath(trimmed))
        {
            return false;
        }

        message = new IpcMessage.CleanRequest(CleanSource.Local, new List<string> { trimmed });
        return true;
    }

    /// <summary>
    /// Only the shape is checked: a drive letter with either slash, a "\\" prefix, or a leading
    /// "/". Existence is not tested.
    /// </summary>
    private static bool LooksLikeFilesystemPath(string value)
    {
        if (value.Length >= 3 &&
            char.IsLetter(value[0]) &&
            value[1] == ':' &&
            (value[2] == '\\' || value[2] == '/'))
        {
            return true;
        }

        if (value.StartsWith(@"\\", StringComparison.Ordinal))
        {
            return true;
        }

        return value.StartsWith('/');
    }

    private static Dictionary<string, List<string>> ParseQuery(string? query)
    {
        // Keys compare without case, and each key collects its values in arrival order.
        var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrEmpty(query))
        {
            return result;
        }

        var stripped = query.StartsWith('?') ? query.Substring(1) : query;
        var pairs = stripped.Split('&');

        foreach (var pair in pairs)
        {
            if (pair.Length == 0)
            {
                continue;
            }

            string key;
            string value;

            var eq = pair.IndexOf('=');
            // A pair without "=" gets an empty value, which ParseClean treats as a missing source
            // or drops from files.
            if (eq < 0)
            {
                // "+" becomes a space before percent-decoding, so a literal plus must be sent as
                // %2B.
                key = Uri.UnescapeDataString(pair.Replace('+', ' '));
                value = string.Empty;
            }
            else
            {
                key = Uri.UnescapeDataString(pair.Substring(0, eq).Replace('+', ' '));
                value = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }

            if (!result.TryGetValue(key, out var list))
            {
                list = new List<string>();
                result[key] = list;
            }

            list.Add(value);
        }

        return result;
    }
}
