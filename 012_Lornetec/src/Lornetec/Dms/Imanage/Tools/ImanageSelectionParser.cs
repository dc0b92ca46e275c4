/*
 * Helpers for reading items the user picked in an iManage dialog. They follow shortcut "target"
 * links to the real item, spot shortcuts that could not be followed, and split a resource ID into
 * library, item number and version.
 */
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Imanage.Tools;

internal static class ImanageSelectionParser
{
    public static string FirstNonEmpty(string? preferred, string fallback)
    {
        return string.IsNullOrEmpty(preferred) ? (fallback ?? "") : preferred;
    }

    public static JToken ResolveTarget(JToken item, int maxDepth)
    {
        var resolved = item;
        // Follows nested target objects at most maxDepth times and stops at the first one without
        // an id. A maxDepth of 0 returns the item unchanged.
        for (var d = 0; d < maxDepth; d++)
        {
            if (resolved["target"] is not JObject t)
            {
                break;
            }

            if (string.IsNullOrEmpty(t["id"]?.ToString()))
            {
                break;
            }

            resolved = t;
        }

        return resolved;
    }

    public static bool IsUnresolvedShortcut(JToken resolved)
    {
        var wstype = resolved["wstype"]?.ToString() ?? "";
        return wstype.EndsWith("_shortcut", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// For example, "LIB!42.3" gives ("LIB", 42, 3), "LIB!42" gives ("LIB", 42, null), and an id
    /// without "!" gives all nulls.
    /// </summary>
    public static (string database, long? itemNumber, long? version) ParseResourceId(string id)
    {
        var dbIdx = id.IndexOf('!');
        if (dbIdx < 0)
        {
            return (null, null, null);
        }

        var db = id[..dbIdx];
        var rest = id[(dbIdx + 1)..];
        var dotIdx = rest.IndexOf('.');
        var itemStr = dotIdx >= 0 ? rest[..dotIdx] : rest;
        var versStr = dotIdx >= 0 ? rest[(dotIdx + 1)..] : null;

        // NumberStyles.None rejects signs, spaces and separators, so an item part that is not all
        // digits keeps only the library.
        if (!long.TryParse(itemStr, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var item))
        {
            return (db, null, null);
        }

        long? version = null;
        if (!string.IsNullOrEmpty(versStr) && long.TryParse(versStr, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var v))
        {
            version = v;
        }

        return (db, item, version);
    }
}
