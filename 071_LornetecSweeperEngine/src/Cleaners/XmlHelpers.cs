/*
 * Gives Open XML parts XDocument load and save helpers, delete calls that swallow errors from
 * items already removed, and a walk that yields the XML comments in a document. Load opens a part
 * read-only, and Save replaces the part's whole content.
 */
using System.Xml;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners;

internal static class XmlHelpers
{
    public static XDocument Load(this OpenXmlPart part)
    {
        // A null part gives a null document, so callers can pass an optional part without checking
        // it first.
        if (part is null) return null;
        using var stream = part.GetStream(FileMode.Open, FileAccess.Read);
        using var reader = XmlReader.Create(stream);
        return XDocument.Load(reader);
    }

    public static void Save(this OpenXmlPart part, XDocument doc)
    {
        // FileMode.Create truncates the part, so the saved document replaces the old content
        // instead of writing over its start.
        using var stream = part.GetStream(FileMode.Create, FileAccess.Write);
        doc.Save(stream);
    }

    /// <summary>
    /// Deletes the reference relationship if present; silently ignores any failure.
    /// </summary>
    public static void TryDeleteReferenceRelationship(this OpenXmlPart part, string relationshipId)
    {
        // A null, empty or blank id is skipped without calling the SDK.
        if (string.IsNullOrWhiteSpace(relationshipId)) return;
        try
        {
            part.DeleteReferenceRelationship(relationshipId);
        }
        catch
        {
            // Already absent
        }
    }

    public static void TryDeletePart(this OpenXmlPartContainer container, OpenXmlPart part)
    {
        try
        {
            // Only InvalidOperationException is swallowed; any other exception from DeletePart
            // reaches the caller.
            container.DeletePart(part);
        }
        catch (InvalidOperationException)
        {
            // Already absent
        }
    }

    public static void TryDeletePart(this OpenXmlPartContainer container, string relId)
    {
        try
        {
            container.DeletePart(relId);
        }
        catch (InvalidOperationException)
        {
            // Already absent
        }
    }

    /// <summary>
    /// Yields lazily as the tree is walked, returning comments in document order from every depth.
    /// </summary>
    public static IEnumerable<XComment> EnumerateXmlComments(XDocument xml)
    {
        foreach (var nodeObj in xml.DescendantNodes())
        {
            if (nodeObj is XComment comment)
            {
                yield return comment;
            }
        }
    }
}
