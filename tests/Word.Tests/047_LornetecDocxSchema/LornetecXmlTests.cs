/*
 * Tests Lornetec.Xml, an XML object model whose types carry the System.Xml.Linq names. The tests
 * pin down behaviour that callers rely on: declared prefixes kept on output, interned names,
 * copying of an element that already has a parent, merged adjacent text, and removal of an
 * attribute set to null. They also cover helpers beyond that model: integer and null-tolerant
 * attribute readers on IReadOnlyXElement, descendant walks with pruning or in post-order, sibling
 * ranges, and XNames lookups for core-property dates.
 */
using Lornetec.Xml;
using Xunit;

namespace Lornetec.Word.Tests;

public class LornetecXmlTests
{
    private const string WordNs = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    /// <summary>
    /// A string converts straight to an XNamespace, and W + "p" then builds a qualified name.
    /// </summary>
    private static readonly XNamespace W = WordNs;

    [Fact]
    public void ParseAndToStringKeepDeclaredPrefixes()
    {
        var doc = XDocument.Parse($"<w:document xmlns:w=\"{WordNs}\"><w:p w:rsid=\"1\"/></w:document>");
        var p = doc.Root!.Element(W + "p")!;

        Assert.Equal("1", p.Attribute(W + "rsid")!.Value);
        // On its own the child re-declares its w prefix after its attributes, and the output has a
        // space before "/>".
        Assert.Equal($"<w:p w:rsid=\"1\" xmlns:w=\"{WordNs}\" />", p.ToString(SaveOptions.DisableFormatting));
    }

    [Fact]
    public void CorePropertyDatesAreFoundByTheirDcNames()
    {
        var core = XDocument.Parse(
            "<cp:coreProperties xmlns:cp=\"http://schemas.openxmlformats.org/package/2006/metadata/core-properties\" " +
            "xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:dcterms=\"http://purl.org/dc/terms/\">" +
            "<dc:creator>Ann</dc:creator>" +
            "<dcterms:created>2024-01-02T03:04:05Z</dcterms:created>" +
            "<dcterms:modified>2024-02-03T04:05:06Z</dcterms:modified>" +
            "</cp:coreProperties>").Root!;

        // creator lives in the dc namespace while created and modified live in dcterms, yet all
        // three are found through XNames.DC, so each DC name must carry the namespace its element
        // actually uses.
        Assert.Equal("Ann", core.Element(Lornetec.Docx.Schema.XNames.DC.creator)?.Value);
        Assert.Equal("2024-01-02T03:04:05Z", core.Element(Lornetec.Docx.Schema.XNames.DC.created)?.Value);
        Assert.Equal("2024-02-03T04:05:06Z", core.Element(Lornetec.Docx.Schema.XNames.DC.modified)?.Value);
    }

    [Fact]
    public void NamesAreInternedSoEqualNamesAreTheSameObject()
    {
        // Same asserts object identity, so building a name from its expanded string and building
        // it from namespace plus local name return one instance.
        Assert.Same(XName.Get("{" + WordNs + "}p"), W + "p");
        // An unqualified "p" is a different name from the one in the w namespace.
        Assert.True((XName)"p" != W + "p");
    }

    [Fact]
    public void AddingAnElementThatHasAParentAddsACopy()
    {
        var first = new XElement("a", new XElement("child"));
        var child = first.Element("child")!;
        // child already belongs to first, so second receives a copy and child stays where it was.
        var second = new XElement("b", child);

        Assert.Same(first, child.Parent);
        Assert.NotSame(child, second.Element("child"));
    }

    [Fact]
    public void AdjacentStringsMergeIntoOneTextNode()
    {
        var e = new XElement("a", "x", "y", new XElement("b", "z"));

        // "x" and "y" become one text node and element b is the second node; Value then
        // concatenates all descendant text into "xyz".
        Assert.Equal(2, e.Nodes().Count());
        Assert.Equal("xyz", e.Value);
    }

    [Fact]
    public void SetAttributeValueWithNullRemovesTheAttribute()
    {
        var e = new XElement("a", new XAttribute("k", 1));
        e.SetAttributeValue("k", null);

        Assert.False(e.HasAttributes);
    }

    [Fact]
    public void AttributeReadersReturnNullWhenMissingOrNotAnInteger()
    {
        // Typed as the read-only interface so the test goes through its attribute readers.
        IReadOnlyXElement e = new XElement("a", new XAttribute("n", "12"), new XAttribute("s", "auto"));

        Assert.Null(e.AttributeValue("missing"));
        Assert.Equal(12, e.AttributeIntegerValue("n"));
        // "auto" is present but not an integer, so the integer reader gives null, just as a
        // missing attribute would.
        Assert.Null(e.AttributeIntegerValue("s"));
    }

    [Fact]
    public void DescendantsWithPredicateDoesNotEnterPrunedElements()
    {
        var root = XElement.Parse("<r><p id='1'/><box><p id='2'/></box></r>");

        // The predicate decides whether to enter an element; box fails it, so the p with id 2
        // inside it is never reached.
        var ids = root.Descendants("p", e => e.Name != "box").Select(p => p.AttributeValue("id"));

        Assert.Equal(new[] { "1" }, ids);
    }

    [Fact]
    public void PostOrderDescendantsYieldsChildrenBeforeParents()
    {
        var root = XElement.Parse("<r><a><b/></a><c/></r>");

        // b comes before its parent a, and a's whole subtree comes before its next sibling c.
        Assert.Equal(new[] { "b", "a", "c" }, root.PostOrderDescendants().Select(e => e.Name.LocalName));
    }

    [Fact]
    public void ChildrenBetweenExclusiveExcludesBothEnds()
    {
        var root = XElement.Parse("<r><a/><b/><c/><d/></r>");
        var a = root.Element("a")!;
        var d = root.Element("d")!;

        Assert.Equal(new[] { "b", "c" }, root.ChildrenBetweenExclusive(a, d).Select(e => e.Name.LocalName));
        // A null end runs the range to the last child, so d is included.
        Assert.Equal(new[] { "b", "c", "d" }, root.ChildrenBetweenExclusive(a, null).Select(e => e.Name.LocalName));
    }

    [Fact]
    public void EmptyElementWithCloseTagStaysNonEmpty()
    {
        // IsEmpty follows the source syntax: an explicit close tag is not empty even with no
        // content.
        Assert.False(XElement.Parse("<a></a>").IsEmpty);
        Assert.True(XElement.Parse("<a/>").IsEmpty);
    }
}
