/*
 * Searches a finished PDF for the applied terms on every surface where a reader could meet them.
 * These surfaces are the page text, text re-read from a flattened copy of the original on
 * rasterized pages, and annotation texts and action targets. When the range starts at page 1 they
 * also include form field values, outline titles, the info dictionary and the XMP. Run opens the
 * output with PdfPig and hands each page to Scan, which uses PageText to pair every character with
 * a user-space point, so that a hit whose letters all lie in exempt quads is dropped. The
 * flattened copy is built at most once, by NoRevisionMarks through QPDF, and only when some page
 * has a raster DPI. Surfaces without geometry are exempted by object reference instead.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;

using Lornetec.Bind.Pdf.Verify;
using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

using UglyToad.PdfPig;
using UglyToad.PdfPig.AcroForms;
using UglyToad.PdfPig.AcroForms.Fields;
using UglyToad.PdfPig.Annotations;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Outline;
using UglyToad.PdfPig.Tokens;

using PdfPoint = Lornetec.Bind.Text.PdfPoint;

namespace Lornetec.Bind.Pdf;

public sealed class TermsCheck : IVerificationCheck
{
    /// <summary>
    /// Dictionary keys read besides the annotation's Contents; each value goes through FieldValue,
    /// so only string, hex and name values are searched.
    /// </summary>
    private static readonly string[] AnnotationTextKeys = ["T", "Subj", "RC", "NM"];

    public string Id => "terms";
    public bool NeedsPdfium => false;
    public CheckResult Run(VerifyContext context, PageRange pages, CancellationToken ct)
    {
        List<CheckFinding> findings = [];
        // With no applied terms the check returns at once with no findings and never opens the
        // PDF.
        var terms = new TermSearch(context.AppliedTerms);
        if (terms.IsEmpty)
            return new CheckResult(Id, findings, []);

        using var doc = PdfDocument.Open(context.Output.Path);
        var termExempt = context.TermExempt.Objects.ToHashSet();
        // Lazy because building the copy reloads, rewrites and reparses the whole original; the
        // first rasterized page creates it and later pages reuse it.
        Lazy<PdfDocument> clean = new(() => NoRevisionMarks(context, termExempt));

        // Reports surfaces that carry no geometry: the finding has no location and no surrounding
        // word, and an exempt reference suppresses every hit on that object.
        void Find(int page, string surface, ObjectRef where, string? text)
        {
            if (string.IsNullOrEmpty(text) || termExempt.Contains(where))
                return;

            foreach ((string term, _, _) in terms.Find(text))
                findings.Add(new CheckFinding(page, "term", null, surface + " " + term, null));
        }

        foreach (int page in pages.Pages())
        {
            ct.ThrowIfCancellationRequested();
            VerifyGeometry.PerPage(findings, page, () =>
            {
                Page content = doc.GetPage(page);
                IReadOnlyList<Quad> exempt = context.TermExempt.On(page);
                Scan(findings, terms, page, content, exempt, "text");
                if (VerifyGeometry.RasterDpi(context, page) is int)
                {
                    Page rendered = clean.Value.GetPage(page);
                    List<Quad> removed = VerifyGeometry.RemovedOn(context, page);
                    // The quads removed on this page count as exempt here as well, so text under
                    // them in the re-read copy is not reported.
                    Scan(findings, terms, page, rendered, [.. exempt, .. removed], "rendered text");
                }

                // annotations can hold a term that no text layer shows
                List<Annotation> annotations = content.GetAnnotations().ToList();
                for (int aix = 0; aix < annotations.Count; aix++)
                {
                    // An annotation is named by its page and its position in the list PdfPig
                    // returns.
                    var target = new ObjectRef.Annotation(page, aix);
                    Annotation annotation = annotations[aix];
                    Find(page, "annotation", target, annotation.Content);
                    foreach (string key in AnnotationTextKeys)
                        Find(page, "annotation", target, FieldValue(doc, annotation.AnnotationDictionary.Data.GetValueOrDefault(key)));
                    foreach (string uri in InvokedUris(doc, annotation.AnnotationDictionary.Data.GetValueOrDefault("A")))
                        Find(page, "annotation", target, uri);
                }
            });
        }

        // Document-level surfaces are scanned once, only on the run whose range starts at page 1,
        // and their findings carry page 0.
        if (pages.First == 1)
        {
            if (doc.TryGetForm(out AcroForm form))
            {
                foreach ((AcroFieldBase field, string name) in WalkFields(form.Fields, null))
                    Find(0, "field", new ObjectRef.Field(name), FieldValue(doc, field.Dictionary.Data.GetValueOrDefault("V")));
            }

            if (doc.TryGetBookmarks(out Bookmarks bookmarks, false))
            {
                foreach ((BookmarkNode node, IReadOnlyList<string> path) in WalkBookmarks(bookmarks.Roots, []))
                    Find(0, "outline", new ObjectRef.OutlineItem(path), node.Title);
            }

            // the document information dictionary
            DictionaryToken? info = doc.Information.DocumentInformationDictionary;
            if (info is not null)
            {
                foreach ((string key, IToken value) in info.Data)
                    Find(0, "info", new ObjectRef.InfoKey(key), FieldValue(doc, value));
            }

            // the xmp metadata
            if (doc.TryGetXmpMetadata(out XmpMetadata xmp))
            {
                foreach ((string name, string value) in XmpEntries(xmp))
                    Find(0, "xmp", new ObjectRef.XmpProperty(name), value);
            }
        }

        // The copy exists only if some page was rasterized, so it is disposed only then.
        if (clean.IsValueCreated)
            clean.Value.Dispose();
        return new CheckResult(Id, findings, []);
    }

    private static void Scan(List<CheckFinding> findings, TermSearch terms, int page, Page content, IReadOnlyList<Quad> exempt, string surface)
    {
        (string text, List<PdfPoint?> at) = PageText(content);
        // The positions in the list match the string one to one, so pos and count index both;
        // OfType drops the nulls that stand for inserted spaces.
        foreach ((string term, int pos, int count) in terms.Find(text))
        {
            List<PdfPoint> letters = at.Skip(pos).Take(count).OfType<PdfPoint>().ToList();
            // A hit is skipped only when every located letter falls inside some exempt quad; one
            // letter outside keeps it.
            if (letters.Count > 0 && letters.All(g => exempt.Any(e => VerifyGeometry.Contains(e, g))))
                continue;

            findings.Add(new CheckFinding(page, "term", At(letters)!, surface + " " + term, Within(text, pos, count)));
        }
    }

    // the whole word around a found term, where the term is only a part of it
    internal static string? Within(string text, int start, int length)
    {
        int left = start, right = start + length;
        while (left > 0 && char.IsLetterOrDigit(text[left - 1]))
            left--;
        while (right < text.Length && char.IsLetterOrDigit(text[right]))
            right++;
        return left != start || right != start + length ? text[left..right] : null;
    }

    // the original with the planned and exempt annotations (and the widgets of planned fields) taken out and the rest flattened
    private static PdfDocument NoRevisionMarks(VerifyContext context, HashSet<ObjectRef> exempt)
    {
        // Drops every planned target and every exempt object; the field names among them also
        // decide which widgets go.
        HashSet<ObjectRef> drop = new(context.Plan.Objects.Select(o => o.Target).Concat(exempt));
        List<string> revised = drop.OfType<ObjectRef.Field>().Select(f => f.FullName).ToList();
        // Reads the original, not the output, into memory, so the output file is never touched.
        using var stripped = QPdfDoc.Load(new MemoryStream(StoredFile.ReadAllBytes(context.Original.Path), false));

        List<QPdfPage> pages = stripped.EnumeratePages().ToList();
        for (int p = 0; p < pages.Count; p++)
        {
            QPdfArray? annots = pages[p].Annots;
            if (annots is null)
                continue;

            QPdfArray kept = stripped.CreateArray();
            List<QPdfObject> entries = annots.Items.ToList();
            for (int index = 0; index < entries.Count; index++)
            {
                // Only dictionaries with /Subtype /Widget get a field name; every other entry gets
                // null and is tested by index alone.
                string? widget = entries[index] is QPdfDict form && form.GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Widget" ? FieldName(form) : null;
                // Pages are numbered from one here, and indexes follow the /Annots array order.
                if (drop.Contains(new ObjectRef.Annotation(p + 1, index)))
                    continue;
                // A widget goes if its name equals a revised field or lies beneath it: "a.b"
                // removes "a.b.c" but not "a.bc".
                if (widget is not null && revised.Any(f => widget == f || widget.StartsWith(f + ".", StringComparison.Ordinal)))
                    continue;

                kept.Add(entries[index]);
            }

            // Every page that had /Annots gets the filtered array, even when nothing was removed.
            pages[p].GetHandle().ReplaceKey("/Annots", kept);
        }

        // The remaining annotations are flattened into the page content before the copy is saved
        // and reopened in PdfPig.
        AnnotationFlattener.Flatten(stripped);
        using var buffer = new MemoryStream();
        stripped.Save(buffer, false);
        return PdfDocument.Open(buffer.ToArray());
    }

    // a form field's whole name (its ancestor fields joined), which is the name the acroform reads it back as
    private static string? FieldName(QPdfDict field)
    {
        List<string> parts = [];
        // Walks up /Parent at most 64 levels, so a parent cycle cannot loop forever; nodes without
        // /T add nothing, so a nameless widget under "form" and "addr" is named "form.addr".
        for (QPdfDict? node = field; node is not null && parts.Count < 64; node = node.GetValueOrDefault<QPdfDict>("/Parent"))
        {
            QPdfString? name = node.GetValueOrDefault<QPdfString>("/T");
            if (name is not null)
                parts.Insert(0, name.Value);
        }

        return parts.Count > 0 ? string.Join('.', parts) : null;
    }

    // the page's letters, with a space wherever two words are a gap apart, and for each character the middle of its letter in user space
    internal static (string Text, List<PdfPoint?> At) PageText(Page page)
    {
        TransformationMatrix user = VerifyGeometry.ToUser(page);
        StringBuilder text = new();
        List<PdfPoint?> at = new();
        Letter? previous = null;

        // letters drawn more than once over the same place (an emboldened run, a shadow) are read once
        Dictionary<string, List<PdfRectangle>> passes = new();
        foreach (Letter letter in page.Letters)
        {
            if (!string.IsNullOrWhiteSpace(letter.Value))
            {
                List<PdfRectangle> drawn = passes.TryGetValue(letter.Value, out var seen) ? seen : passes[letter.Value] = [];
                // More than 70% of the smaller box shared with an earlier copy of the same
                // character counts as a repeat; whitespace letters are never compared.
                if (drawn.Any(b => Overlap(b, letter.BoundingBox) > 0.7))
                    continue;

                drawn.Add(letter.BoundingBox);
            }

            // A space is inserted only between two visible letters, so whitespace the PDF itself
            // draws is never doubled.
            if (previous is not null && !string.IsNullOrWhiteSpace(letter.Value) && !string.IsNullOrWhiteSpace(previous.Value))
            {
                double dx = letter.StartBaseLine.X - previous.EndBaseLine.X, dy = letter.StartBaseLine.Y - previous.EndBaseLine.Y;
                // The gap from the previous letter's baseline end to this one's start must exceed
                // a fifth of the larger point size, with a minimum size of 1: at 10 pt a gap over
                // 2 units adds a space.
                if (Math.Sqrt((dx * dx) + (dy * dy)) > 0.2 * Math.Max(1, Math.Max(letter.PointSize, previous.PointSize)))
                {
                    text.Append(' ');
                    at.Add(null);
                }
            }

            UglyToad.PdfPig.Core.PdfPoint middle = Middle(letter);
            // A letter whose value holds several characters, such as a ligature, repeats its point
            // once per character, keeping the list in step with the text.
            for (int i = 0; i < letter.Value.Length; i++)
                at.Add(VerifyGeometry.ToUser(user, middle));

            text.Append(letter.Value);
            // Skipped repeats never become the previous letter, so gaps are measured from the last
            // letter kept.
            previous = letter;
        }

        return (text.ToString(), at);
    }

    // the share of the smaller bounds that the two rectangles have in common
    private static double Overlap(PdfRectangle a, PdfRectangle b)
    {
        // The intersection area divided by the smaller area: two 10 by 10 boxes offset by 2 share
        // 8 × 10 = 80 of 100, giving 0.8; disjoint or zero-area boxes give 0.
        double width = Math.Min(a.Right, b.Right) - Math.Max(a.Left, b.Left), height = Math.Min(a.Top, b.Top) - Math.Max(a.Bottom, b.Bottom);
        double area = Math.Min(a.Width * a.Height, b.Width * b.Height);
        return width > 0 && height > 0 && area > 0 ? width * height / area : 0;
    }

    // the middle of a letter, lifted off its baseline by a fifth of its size
    private static UglyToad.PdfPig.Core.PdfPoint Middle(Letter letter)
    {
        UglyToad.PdfPig.Core.PdfPoint start = letter.StartBaseLine, end = letter.EndBaseLine;
        double dx = end.X - start.X, dy = end.Y - start.Y, length = Math.Sqrt((dx * dx) + (dy * dy));
        if (length < 1e-6)
            return start;

        // The offset turns the baseline direction a quarter turn counterclockwise, so
        // left-to-right text is lifted upward by 0.2 × the point size, whatever the scale.
        double off = 0.2 * letter.PointSize / length;
        return new UglyToad.PdfPig.Core.PdfPoint((start.X + end.X) / 2 - (dy * off), (start.Y + end.Y) / 2 + (dx * off));
    }

    /// <summary>
    /// The smallest upright rectangle around the letter points; a single point gives a zero-sized
    /// quad, and no points give null.
    /// </summary>
    private static Quad? At(List<PdfPoint> points)
    {
        if (points.Count == 0)
            return null;

        float left = points.Min(p => p.X), bottom = points.Min(p => p.Y), right = points.Max(p => p.X), top = points.Max(p => p.Y);
        return Quad.FromRect(left, bottom, right - left, top - bottom);
    }

    /// <summary>
    /// Indirect references are followed until a value is reached; numbers, arrays, dictionaries and
    /// a missing token give null.
    /// </summary>
    private static string? FieldValue(PdfDocument doc, IToken? token) => token switch
    {
        IndirectReferenceToken reference => FieldValue(doc, doc.Structure.GetObject(reference.Data).Data),
        StringToken text => text.Data,
        HexToken hex => hex.Data,
        NameToken name => name.Data,
        _ => null,
    };

    // every field with its full name, its ancestors' names joined in "Parent.Child" order
    private static IEnumerable<(AcroFieldBase Field, string Name)> WalkFields(IEnumerable<AcroFieldBase> fields, string? parent)
    {
        foreach (AcroFieldBase field in fields)
        {
            string? part = field.Information.PartialName;
            // A field without a partial name takes its parent's name, and a nameless top-level
            // field gets an empty name; parents come before their children.
            string full = parent is null ? part ?? string.Empty : part is null ? parent : parent + "." + part;
            yield return (field, full);
            if (field is AcroNonTerminalField container)
                foreach ((AcroFieldBase child, string name) in WalkFields(container.Children, full))
                    yield return (child, name);
        }
    }

    // the uris, files and destinations that an annotation's action names
    private static IEnumerable<string> InvokedUris(PdfDocument doc, IToken? action)
    {
        IToken? resolved = Resolve(doc, action);
        if (resolved is not DictionaryToken invoked)
            yield break;

        // URI is the link of a URI action, F the file of a launch or remote action, and D a
        // destination, which may be a name, a string or an explicit array.
        foreach (string key in new[] { "URI", "F", "D" })
        {
            IToken? target = Resolve(doc, invoked.Data.GetValueOrDefault(key));
            List<IToken?> tokens = new();
            // File specification dictionaries give their F and UF strings; array elements are each
            // tried, and page references resolve to dictionaries that give nothing.
            if (target is DictionaryToken dictionary)
                tokens.AddRange(new[] { dictionary.Data.GetValueOrDefault("F"), dictionary.Data.GetValueOrDefault("UF") });
            else if (target is ArrayToken array)
                tokens.AddRange(array.Data);
            else
                tokens.Add(target);

            foreach (IToken? token in tokens)
            {
                string? value = FieldValue(doc, token);
                if (value is not null)
                    yield return value;
            }
        }
    }

    /// <summary>
    /// Follows one reference only; FieldValue follows any further chain.
    /// </summary>
    private static IToken? Resolve(PdfDocument doc, IToken? token) => token is IndirectReferenceToken reference ? doc.Structure.GetObject(reference.Data).Data : token;

    private static IEnumerable<(BookmarkNode Node, IReadOnlyList<string> Path)> WalkBookmarks(IEnumerable<BookmarkNode> nodes, IReadOnlyList<string> parent)
    {
        foreach (BookmarkNode node in nodes)
        {
            // Each node's path holds the titles from the root down to itself, and nodes come
            // before their children.
            IReadOnlyList<string> path = [.. parent, node.Title];
            yield return (node, path);
            foreach ((BookmarkNode child, IReadOnlyList<string> childPath) in WalkBookmarks(node.Children, path))
                yield return (child, childPath);
        }
    }

    // the xmp's leaf elements and attributes, or its raw text where it is not well-formed xml
    private static IEnumerable<(string Name, string Value)> XmpEntries(XmpMetadata xmp)
    {
        XDocument document;
        try
        {
            document = xmp.GetXDocument();
        }
        catch (XmlException)
        {
            // Unparsable XMP is still searched as one block of UTF-8 text under an empty name.
            return [("", Encoding.UTF8.GetString(xmp.GetXmlBytes()))];
        }

        // Leaf elements give their text and every attribute in the tree gives its value, namespace
        // declarations included.
        return document.Descendants().Where(e => !e.HasElements).Select(e => (ElementName(e), e.Value))
            .Concat(document.Descendants().SelectMany(e => e.Attributes()).Select(a => (a.Name.LocalName, a.Value)));
    }

    /// <summary>
    /// Names a value by its nearest element outside the RDF namespace, so an rdf:li inside a title
    /// element is reported as "title".
    /// </summary>
    private static string ElementName(XElement element) => (element.AncestorsAndSelf().FirstOrDefault(e => e.Name.NamespaceName != Rdf) ?? element).Name.LocalName;

    private const string Rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
}
