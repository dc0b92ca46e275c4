/*
 * Hands out DR.uuid values from one process-wide counter. The counter is bumped with
 * Interlocked.Increment, so concurrent callers get distinct numbers. The values are added to or
 * removed from whole content parts or single element subtrees.
 */
using System.Globalization;
using System.Threading;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing;

internal static class UuidUtils
{
    /// <summary>
    /// Shared across all documents, so the numbers keep rising from call to call; the first one
    /// issued is 1.
    /// </summary>
    private static long iUid;

    public static string GetUuid(this IReadOnlyXElement element)
    {
        // Throws through AssertNotNull when the element has no uuid attribute.
        return element.Attribute(DR.uuid).AssertNotNull().Value;
    }

    public static XAttribute GenerateUuid()
    {
        return new XAttribute(DR.uuid, Interlocked.Increment(ref iUid));
    }

    public static void AssignUuidsToMarkupInContentParts(DocxDocument document)
    {
        document.ContentParts.ForEach(AssignUuidToAllElements);
    }

    public static void RemoveUuidsFromMarkupInContentParts(DocxDocument document)
    {
        document.ContentParts.ForEach(RemoveUuidFromAllElements);
    }

    public static void AddUuidsToMarkupInElement(this XElement element)
    {
        // Any existing uuid attribute is overwritten with a fresh number rather than kept.
        element.DescendantsAndSelf().ForEach(a => a.GetOrCreateAttribute(DR.uuid).Item1.Value = Interlocked.Increment(ref iUid).ToString(CultureInfo.InvariantCulture));
    }

    public static void RemoveUuidsFromMarkupInElement(this XElement element)
    {
        foreach (XElement elt in element.DescendantsAndSelf())
        {
            elt.Attribute(DR.uuid)?.Remove();
        }
    }

    private static void AssignUuidToAllElements(DocxPart part)
    {
        part.XRoot.AssertNotNull().DescendantsAndSelf().ForEach(a => a.GetOrCreateAttribute(DR.uuid).Item1.Value = Interlocked.Increment(ref iUid).ToString(CultureInfo.InvariantCulture));
    }

    private static void RemoveUuidFromAllElements(DocxPart part)
    {
        foreach (XElement elt in part.XRoot.AssertNotNull().DescendantsAndSelf())
        {
            elt.Attribute(DR.uuid)?.Remove();
        }
    }
}
