/*
 * Finds relationship URIs that the Open XML SDK could not parse and holds as rewritten URIs, then
 * reads back their original target text. Describe gives a readable form for reports, and
 * ReplaceMalformedWithSentinel swaps each such relationship for a parseable sentinel URI that
 * keeps the same id.
 */
using System.Reflection;
using System.Text.Encodings.Web;

using DocumentFormat.OpenXml.Packaging;

namespace Lornetec.Sweeper.Engine.Cleaners;

internal static class RelationshipTarget
{
    // The SDK may keep relationship URIs it could not validate as temporary rewritten
    // URIs; their original target is read back via reflection.
    private static readonly PropertyInfo? RewrittenUriTarget = typeof(OpenXmlPackage).Assembly
        .GetType("DocumentFormat.OpenXml.Packaging.PackageUriHandlingExtensions+RewrittenUri")
        ?.GetProperty("Target", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

    internal static string Describe(Uri uri) => IsRewritten(uri)
        ? TargetOf(uri) ?? "(invalid link)"
        : uri.ToString();

    internal static void ReplaceMalformedWithSentinel(OpenXmlPackage package)
    {
        // The package itself is added to its parts, so relationships held at package level are
        // covered too.
        foreach (var container in package.GetAllParts().Cast<OpenXmlPartContainer>().Prepend(package))
        {
            foreach (var rel in container.HyperlinkRelationships
                .Cast<ReferenceRelationship>()
                .Concat(container.ExternalRelationships)
                .Where(rel => IsRewritten(rel.Uri))
                .ToList())
            {
                var sentinel = new Uri(
                    $"https://invalid?original={UrlEncoder.Default.Encode(TargetOf(rel.Uri) ?? "missing")}");
                container.DeleteReferenceRelationship(rel);

                if (rel is HyperlinkRelationship)
                {
                    // Re-adding with the same id keeps any markup that refers to the relationship
                    // by id valid.
                    container.AddHyperlinkRelationship(sentinel, rel.IsExternal, rel.Id);
                }
                else
                {
                    container.AddExternalRelationship(rel.RelationshipType, sentinel, rel.Id);
                }
            }
        }
    }

    private static bool IsRewritten(Uri uri) =>
        uri.IsAbsoluteUri && uri.Scheme == "rewritten";

    private static string? TargetOf(Uri uri) =>
        RewrittenUriTarget?.GetValue(uri) as string;
}
