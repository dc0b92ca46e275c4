/*
 * Pulls the library (database) and folder ID out of an iManage dialog's JSON result. It tries
 * several response shapes in a fixed order and returns the first one that yields a library.
 */
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Imanage.Rest;

internal static class ImanageDialogResponseParser
{
    public static (string library, string folderId) ExtractFolderLocation(JToken data)
    {
        // The same four location fields are scanned twice, first for objects with database and id,
        // then for plain string ids.
        var candidates = new[]
        {
            data["location"],
            data["output_data"]?["location"],
            data["output_data"]?["loc"],
            data["loc"],
        };

        foreach (var candidate in candidates)
        {
            if (candidate is JObject locObj)
            {
                var lib = locObj["database"]?.ToString();
                var fid = locObj["id"]?.ToString();
                if (!string.IsNullOrEmpty(lib) && !string.IsNullOrEmpty(fid))
                {
                    return (lib, fid);
                }
            }
        }

        // A string location such as "LIB!123" gives library "LIB" and keeps the whole string as
        // the folder ID.
        foreach (var candidate in candidates)
        {
            if (candidate is JValue { Type: JTokenType.String })
            {
                var s = candidate.ToString();
                if (!string.IsNullOrEmpty(s) && s.Contains('!'))
                {
                    var parts = s.Split('!');
                    return (parts[0], s);
                }
            }
        }

        // Only the first entry of a selected array is used, and its folder ID is null if the entry
        // has no "id".
        var selected = data["output_data"]?["selected"] as JArray;
        if (selected is { Count: > 0 })
        {
            var first = selected.First;
            var lib = first["database"]?.ToString();
            if (!string.IsNullOrEmpty(lib))
            {
                return (lib, first["id"]?.ToString());
            }
        }

        var sel = data["selected"]?.ToString();
        if (!string.IsNullOrEmpty(sel) && sel.Contains('!'))
        {
            var parts = sel.Split('!');
            return (parts[0], sel);
        }

        var db = data["database"]?.ToString();
        if (!string.IsNullOrEmpty(db))
        {
            return (db, data["id"]?.ToString());
        }

        // Both values are null when no shape matched.
        return (null, null);
    }
}
