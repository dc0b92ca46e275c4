// Stand-in for Aspose.Words (package not served): the resource-loading callback, and the gate every
// external resource a document names passes before LibreOffice sees the document. The stand-in cannot
// hand LibreOffice the bytes a callback would supply, so it asks the callback about each resource and
// removes the ones it skips; resources on the network are always removed (LibreOffice would fetch them).
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;

namespace Aspose.Words.Loading
{
    public enum ResourceLoadingAction
    {
        /// <summary>Load the resource as usual.</summary>
        Default,

        /// <summary>Leave the resource out.</summary>
        Skip,

        /// <summary>The callback supplied the data (the stand-in cannot take it and leaves the resource out).</summary>
        UserProvided,
    }

    public interface IResourceLoadingCallback
    {
        ResourceLoadingAction ResourceLoading(ResourceLoadingArgs args);
    }

    public class ResourceLoadingArgs
    {
        internal ResourceLoadingArgs(string uri, string originalUri)
        {
            this.Uri = uri;
            this.OriginalUri = originalUri;
        }

        /// <summary>The full URI of the resource; empty when a relative link has no base to resolve against.</summary>
        public string Uri { get; }

        /// <summary>The link as the document writes it.</summary>
        public string OriginalUri { get; }
    }

    internal static class ExternalResources
    {
        private static readonly Regex Tag = new(@"<(?<name>[A-Za-z][\w:-]*)(?<attrs>\s[^>]*)?>", RegexOptions.Compiled);

        private static readonly Regex Attribute = new(
            @"(?<=\s)(?<name>[\w:-]+)\s*=\s*(?:""(?<v>[^""]*)""|'(?<v>[^']*)'|(?<v>[^\s""'>]+))", RegexOptions.Compiled);

        private static readonly Regex CssReference = new(
            @"url\(\s*(?:""(?<v>[^""]*)""|'(?<v>[^']*)'|(?<v>[^)\s]*))\s*\)|@import\s+(?:""(?<v>[^""]*)""|'(?<v>[^']*)')",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>Attributes that make a browser (or LibreOffice) load something.</summary>
        private static readonly HashSet<string> ResourceAttributes = new(StringComparer.OrdinalIgnoreCase)
        {
            "src", "background", "data", "lowsrc", "dynsrc", "poster", "codebase", "srcset",
        };

        /// <summary>
        /// Passes each resource the HTML names through the gate: allowed local ones are written as absolute
        /// file URIs (LibreOffice reads the HTML from a temporary folder), refused ones are removed.
        /// </summary>
        internal static string Html(string html, string? folder, IResourceLoadingCallback? callback)
        {
            html = CssReference.Replace(html, m =>
            {
                string? kept = Gate(m.Groups["v"].Value, folder, callback);
                if (kept == m.Groups["v"].Value) return m.Value;
                if (kept == null) return m.Value.StartsWith("@", StringComparison.Ordinal) ? string.Empty : "url()";
                return m.Value.Replace(m.Groups["v"].Value, kept);
            });

            return Tag.Replace(html, tag =>
            {
                string name = tag.Groups["name"].Value;
                string attrs = Attribute.Replace(tag.Groups["attrs"].Value, a =>
                {
                    string attribute = a.Groups["name"].Value;
                    bool resource = ResourceAttributes.Contains(attribute)
                                    || (attribute.Equals("href", StringComparison.OrdinalIgnoreCase) && name.Equals("link", StringComparison.OrdinalIgnoreCase));
                    if (!resource) return a.Value;
                    if (attribute.Equals("srcset", StringComparison.OrdinalIgnoreCase)) return string.Empty;
                    string? kept = Gate(a.Groups["v"].Value, folder, callback);
                    return kept == null ? string.Empty : $"{attribute}=\"{kept.Replace("\"", "%22")}\"";
                });
                return "<" + name + attrs + ">";
            });
        }

        /// <summary>
        /// External relationships of every part (linked pictures, templates, frames), except hyperlinks,
        /// which nothing loads: refused ones are deleted.
        /// </summary>
        internal static void Package(WordprocessingDocument package, string? folder, IResourceLoadingCallback? callback)
        {
            var parts = new List<OpenXmlPartContainer> { package };
            parts.AddRange(package.GetAllParts());
            foreach (var part in parts)
            {
                foreach (var relationship in part.ExternalRelationships.ToList())
                {
                    string link = relationship.Uri.OriginalString;
                    if (Gate(link, folder, callback) == null) part.DeleteExternalRelationship(relationship);
                }
            }
        }

        /// <summary>The link to use (absolute for local files), or null when the resource is refused.</summary>
        private static string? Gate(string link, string? folder, IResourceLoadingCallback? callback)
        {
            string trimmed = link.Trim();
            // Nothing to load: empty links, fragments and inline data.
            if (trimmed.Length == 0 || trimmed.StartsWith("#", StringComparison.Ordinal)
                || trimmed.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
                return link;

            string uri;
            if (System.Uri.TryCreate(trimmed, UriKind.Absolute, out var absolute) && !Path.IsPathRooted(trimmed))
                uri = absolute.AbsoluteUri;
            else if (Path.IsPathRooted(trimmed))
                uri = new Uri(Path.GetFullPath(trimmed)).AbsoluteUri;
            else if (folder != null)
                uri = new Uri(Path.GetFullPath(Path.Combine(folder, System.Uri.UnescapeDataString(trimmed)))).AbsoluteUri;
            else
                uri = string.Empty;

            if (callback?.ResourceLoading(new ResourceLoadingArgs(uri, link)) is ResourceLoadingAction.Skip or ResourceLoadingAction.UserProvided)
                return null;

            // Unresolvable relative links and anything off this machine are refused.
            if (uri.Length == 0 || !System.Uri.TryCreate(uri, UriKind.Absolute, out var resolved) || !resolved.IsFile || resolved.IsUnc)
                return null;
            return uri;
        }
    }
}
