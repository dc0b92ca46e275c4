using System.Xml.Linq;
using Lornetec.Bind.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.AcroForms;
using UglyToad.PdfPig.AcroForms.Fields;
using UglyToad.PdfPig.Outline;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Reads the object inventory of an original PDF (<see cref="MarkInventory"/>): every image placed
/// on each page with its quad and D-hash, and the objects a mark can name - annotations, form
/// fields, outline items and metadata entries - each with the redaction that removes it. Kinds are
/// the mark object kinds' wire forms, which is how the engine looks them up.
/// </summary>
public static class MarkInventoryReader
{
    public static MarkInventory Read(byte[] pdf, string inputHash, string? password, Action<int, int> progress)
    {
        using var doc = password is null
            ? PdfDocument.Open(pdf)
            : PdfDocument.Open(pdf, new ParsingOptions { Password = password });
        var images = new List<PlacedImage>();
        var unread = new List<int>();
        var objects = new List<InventoryObject>();
        int pages = doc.NumberOfPages;
        for (int n = 1; n <= pages; n++)
        {
            var page = doc.GetPage(n);
            try
            {
                // Listed whole or not at all: a page whose images cannot all be read is refused,
                // never half listed.
                images.AddRange(ImageFingerprints.OnPage(page).Select(i => i.Img).ToList());
            }
            catch (Exception e) when (e is not OutOfMemoryException)
            {
                unread.Add(n);
            }

            int index = 0;
            foreach (var annotation in page.GetAnnotations())
            {
                // The /NM name when the annotation has one, its place on the page otherwise.
                string reference = annotation.Name is { Length: > 0 } nm
                    ? InventoryRefs.AnnotationName(nm)
                    : InventoryRefs.Positional(inputHash, n, index);
                objects.Add(new InventoryObject("annotation", reference, n,
                    new ObjectRedaction(new ObjectRef.Annotation(n, index), ObjectAction.Remove)));
                index++;
            }
            progress(n, pages);
        }

        if (doc.TryGetForm(out AcroForm form))
            foreach (var field in form.Fields)
                Fields(field, null, objects);

        if (doc.TryGetBookmarks(out Bookmarks outline))
            Outline(outline.Roots, [], objects);

        foreach (var key in doc.Information.DocumentInformationDictionary.Data.Keys)
            objects.Add(new InventoryObject("metadata", InventoryRefs.Info(key), null,
                new ObjectRedaction(new ObjectRef.InfoKey(key), ObjectAction.Remove)));

        if (doc.TryGetXmpMetadata(out var xmp))
            foreach (var property in XmpProperties(xmp.GetXDocument()))
                objects.Add(new InventoryObject("metadata", InventoryRefs.Xmp(property), null,
                    new ObjectRedaction(new ObjectRef.XmpProperty(property), ObjectAction.Remove)));

        return new MarkInventory(inputHash, pages, images, unread, objects);
    }

    /// <summary>Terminal fields by fully-qualified name ("Parent.Child").</summary>
    private static void Fields(AcroFieldBase field, string? parent, List<InventoryObject> into)
    {
        string? partial = field.Information.PartialName;
        string name = parent is null ? partial ?? "" : partial is null ? parent : parent + "." + partial;
        if (field is AcroNonTerminalField group)
        {
            foreach (var child in group.Children) Fields(child, name, into);
            return;
        }
        into.Add(new InventoryObject("field", name, field.PageNumber,
            new ObjectRedaction(new ObjectRef.Field(name), ObjectAction.Remove)));
    }

    /// <summary>Outline items depth first, each by its breadcrumb of titles.</summary>
    private static void Outline(IEnumerable<BookmarkNode> nodes, List<string> path, List<InventoryObject> into)
    {
        foreach (var node in nodes)
        {
            List<string> here = [.. path, node.Title];
            into.Add(new InventoryObject("outline", InventoryRefs.Outline(here),
                node is DocumentBookmarkNode d ? d.PageNumber : null,
                new ObjectRedaction(new ObjectRef.OutlineItem(here), ObjectAction.Remove)));
            Outline(node.Children, here, into);
        }
    }

    /// <summary>The prefixed names of the properties the rdf:Description elements carry, as
    /// child elements or as attributes, each once in document order.</summary>
    private static IEnumerable<string> XmpProperties(XDocument xmp)
    {
        XNamespace rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        var names = new List<string>();
        foreach (var description in xmp.Descendants(rdf + "Description"))
        {
            var properties = description.Attributes()
                .Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != rdf && a.Name.Namespace != XNamespace.None)
                .Select(a => Prefixed(description, a.Name))
                .Concat(description.Elements().Select(e => Prefixed(e, e.Name)));
            foreach (var p in properties)
                if (!names.Contains(p)) names.Add(p);
        }
        return names;
    }

    private static string Prefixed(XElement scope, XName name) =>
        scope.GetPrefixOfNamespace(name.Namespace) is { Length: > 0 } prefix
            ? prefix + ":" + name.LocalName
            : name.LocalName;
}
