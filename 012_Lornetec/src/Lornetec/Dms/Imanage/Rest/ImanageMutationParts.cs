using System.Linq;

namespace Lornetec.Dms.Imanage.Rest
{
    /// <summary>Query keys and path pieces shared by the REST calls.</summary>
    internal static class ImanageMutationParts
    {
        public const string Fields = "fields";

        public const string Limits = "limits";

        public const string Download = "download";

        /// <summary>
        /// The call's path for logs: the root, then the non-empty segments, joined by '/', with the
        /// query parts the call sends appended.
        /// </summary>
        public static string Uri(string root, ImanageUriParts parts, params string[] segments)
        {
            string path = string.Join("/", new[] { root }.Concat(segments).Where(s => !string.IsNullOrEmpty(s)));
            return parts.Count == 0
                ? path
                : path + "?" + string.Join("&", parts.Select(p => $"{p.Key}={p.Value}"));
        }
    }

    /// <summary>The file type a download asks for.</summary>
    internal static class FileType
    {
        /// <summary>The document as stored, not a rendition.</summary>
        public const string Native = "native";
    }
}
