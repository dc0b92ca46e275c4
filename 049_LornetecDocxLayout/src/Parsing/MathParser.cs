/*
 * Converts Office Math XML into model nodes by walking each zone's child elements in document
 * order. ParseOMath and ParseOMathPara are the entry points. ParseChildren filters a container's
 * children and passes content elements to ParseNode, which builds one node per element; its
 * arguments recurse through Argument and ToArgument back into ParseChildren, so nesting depth
 * follows the XML. The Context is shared through the whole walk: every unrendered element adds to
 * its one diagnostics list, and every run resolves its Word formatting through its callback. The
 * helpers match elements and attributes by local name alone, so prefixes and namespaces do not
 * change lookups.
 */
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Reads Office Math (§22.1) into the math node tree: <c>m:oMath</c> zones and <c>m:oMathPara</c>
/// paragraphs, with their runs, fractions, radicals, scripts, n-ary operators, delimiters,
/// functions, accents, bars, boxes, group characters, limits, matrices, equation arrays and
/// phantoms. Elements outside that set are reported and skipped.
/// </summary>
internal static class MathParser
{
    /// <summary>
    /// Needed because m:rPr and w:rPr share the local name "rPr", so ParseRun must check the
    /// namespace to find the math properties.
    /// </summary>
    private const string MathNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/math";

    /// <summary>Where diagnostics go, the zone's source path, and how a run's w:rPr resolves.</summary>
    internal sealed record Context(
        List<Diagnostic> Diagnostics,
        string SourcePath,
        Func<W.RunProperties?, RunProperties> ResolveRunProperties);

    /// <summary>
    /// Entry point for one m:oMath zone, also called for each equation of an m:oMathPara.
    /// </summary>
    public static OMathModel ParseOMath(OpenXmlElement oMath, Context ctx)
    {
        var children = ParseChildren(oMath, ctx);
        // The zone's Style comes from the first MathRun at the top level, including runs of
        // flattened nested zones; runs inside fractions, scripts and other structures are not
        // searched, so Style is null when none sits at the top.
        return new OMathModel(children) { Style = FirstRunStyle(children) };
    }

    public static OMathParaModel ParseOMathPara(OpenXmlElement oMathPara, Context ctx)
    {
        // Only direct m:oMath children become equations; m:oMathParaPr and any other child are not
        // parsed here.
        var equations = oMathPara.Elements()
            .Where(static child => child.LocalName == "oMath")
            .Select(child => ParseOMath(child, ctx))
            .ToList();
        // Child and Val accept null, so a missing m:oMathParaPr or m:jc, or an unlisted value,
        // leaves the justification null rather than choosing one.
        var justification = Val(Child(Child(oMathPara, "oMathParaPr"), "jc")) switch
        {
            "left" => MathJustification.Left,
            "right" => MathJustification.Right,
            "center" => MathJustification.Center,
            "centerGroup" => MathJustification.CenterGroup,
            _ => (MathJustification?)null,
        };
        // Takes the first equation that has a style, so a leading equation without top-level runs
        // does not leave the paragraph unstyled.
        return new OMathParaModel(equations, justification) { Style = equations.FirstOrDefault(static e => e.Style is not null)?.Style };
    }

    /// <summary>
    /// Returns the container's content nodes in document order and reports, but skips, elements
    /// ParseNode does not handle.
    /// </summary>
    private static List<MathNode> ParseChildren(OpenXmlElement container, Context ctx)
    {
        var nodes = new List<MathNode>();
        foreach (var child in container.Elements())
        {
            switch (child.LocalName)
            {
                case "oMath":
                    // A nested zone is flattened into the parent's list instead of becoming a node
                    // of its own.
                    nodes.AddRange(ParseChildren(child, ctx));
                    break;
                // Any local name ending in "Pr" matches, for example argPr, fPr or naryPr; the
                // cases are tested in order, so this comes after "oMath".
                case var name when name.EndsWith("Pr", StringComparison.Ordinal):
                    // Property elements (argPr, ctrlPr, rPr, ...) carry no content of their own.
                    break;
                // Bookmark, proofing and permission markers are dropped with no diagnostic.
                case "bookmarkStart" or "bookmarkEnd" or "proofErr" or "permStart" or "permEnd":
                    break;
                default:
                    if (ParseNode(child, ctx) is { } node)
                    {
                        nodes.Add(node);
                    }
                    else
                    {
                        // Only an Info is recorded; the element and everything inside it are left
                        // out, and parsing continues with the next sibling.
                        ctx.Diagnostics.Add(new Diagnostic(
                            "math-element-unsupported",
                            DiagnosticSeverity.Info,
                            $"The math element '{child.LocalName}' is not rendered.",
                            ctx.SourcePath));
                    }

                    break;
            }
        }

        return nodes;
    }

    /// <summary>
    /// Returns null only for a local name outside the switch, which ParseChildren then reports.
    /// </summary>
    private static MathNode? ParseNode(OpenXmlElement element, Context ctx)
    {
        // Property elements follow the name-plus-Pr convention, so "f" finds fPr and "nary" finds
        // naryPr; when absent this is null and each lookup below falls back to its default.
        var properties = Child(element, element.LocalName + "Pr");
        // Defaults when a property is absent: a barred fraction, an integral sign for n-ary
        // operators, "(", ")" and "|" for delimiters, bottom position for bars and group
        // characters, and no limit location. Delimiter grow and phantom show use "absent or on",
        // so they default to true, while Flag alone defaults to false.
        return element.LocalName switch
        {
            "r" => ParseRun(element, ctx),
            "f" => new MathFraction(
                Val(Child(properties, "type")) switch
                {
                    "skw" => FractionType.Skewed,
                    "lin" => FractionType.Linear,
                    "noBar" => FractionType.NoBar,
                    _ => FractionType.Bar,
                },
                Argument(element, "num", ctx),
                Argument(element, "den", ctx)),
            "rad" => new MathRadical(Argument(element, "deg", ctx), Argument(element, "e", ctx), Flag(properties, "degHide")),
            "sSup" => new MathScriptNode(MathScriptKind.Sup, Argument(element, "e", ctx), MathArgument.Empty, Argument(element, "sup", ctx)),
            "sSub" => new MathScriptNode(MathScriptKind.Sub, Argument(element, "e", ctx), Argument(element, "sub", ctx), MathArgument.Empty),
            "sSubSup" => new MathScriptNode(MathScriptKind.SubSup, Argument(element, "e", ctx), Argument(element, "sub", ctx), Argument(element, "sup", ctx)),
            "sPre" => new MathScriptNode(MathScriptKind.Pre, Argument(element, "e", ctx), Argument(element, "sub", ctx), Argument(element, "sup", ctx)),
            "nary" => new MathNary(
                Val(Child(properties, "chr")) ?? "\u222B",
                Val(Child(properties, "limLoc")) switch
                {
                    "undOvr" => LimitLocation.UnderOver,
                    "subSup" => LimitLocation.SubSup,
                    _ => null,
                },
                Flag(properties, "grow"),
                Flag(properties, "subHide"),
                Flag(properties, "supHide"),
                Argument(element, "sub", ctx),
                Argument(element, "sup", ctx),
                Argument(element, "e", ctx)),
            "d" => new MathDelimiter(
                Val(Child(properties, "begChr")) ?? "(",
                Val(Child(properties, "endChr")) ?? ")",
                Val(Child(properties, "sepChr")) ?? "|",
                Val(Child(properties, "shp")) == "match" ? DelimiterShape.Match : DelimiterShape.Centered,
                Child(properties, "grow") is null || Flag(properties, "grow"),
                [.. element.Elements().Where(static e => e.LocalName == "e").Select(e => ToArgument(e, ctx))]),
            "func" => new MathFunction(Argument(element, "fName", ctx), Argument(element, "e", ctx)),
            "acc" => new MathAccent(Val(Child(properties, "chr")) ?? "\u0302", Argument(element, "e", ctx)),
            "bar" => new MathBar(Val(Child(properties, "pos")) != "top", Argument(element, "e", ctx)),
            "box" => new MathBox(
                Argument(element, "e", ctx),
                Flag(properties, "opEmu"),
                Flag(properties, "noBreak"),
                Flag(properties, "diff"),
                ReadBreak(Child(properties, "brk")),
                Flag(properties, "aln")),
            "borderBox" => new MathBorderBox(
                Argument(element, "e", ctx),
                new MathBorderBoxFlags(
                    Flag(properties, "hideTop"),
                    Flag(properties, "hideBot"),
                    Flag(properties, "hideLeft"),
                    Flag(properties, "hideRight"),
                    Flag(properties, "strikeH"),
                    Flag(properties, "strikeV"),
                    Flag(properties, "strikeBLTR"),
                    Flag(properties, "strikeTLBR"))),
            "groupChr" => new MathGroupChar(
                Val(Child(properties, "chr")) ?? "\u23DF",
                Val(Child(properties, "pos")) != "top",
                Val(Child(properties, "vertJc")) == "top" ? VerticalJustification.Top : VerticalJustification.Bottom,
                Argument(element, "e", ctx)),
            "limLow" => new MathLimit(false, Argument(element, "e", ctx), Argument(element, "lim", ctx)),
            "limUpp" => new MathLimit(true, Argument(element, "e", ctx), Argument(element, "lim", ctx)),
            "m" => new MathMatrix(
                [.. element.Elements().Where(static row => row.LocalName == "mr")
                    .Select(row => (IReadOnlyList<MathArgument>)[.. row.Elements().Where(static e => e.LocalName == "e").Select(e => ToArgument(e, ctx))])]),
            "eqArr" => new MathEqArray([.. element.Elements().Where(static e => e.LocalName == "e").Select(e => ToArgument(e, ctx))]),
            "phant" => new MathPhantom(
                Argument(element, "e", ctx),
                Child(properties, "show") is null || Flag(properties, "show"),
                Flag(properties, "zeroAsc"),
                Flag(properties, "zeroDesc"),
                Flag(properties, "zeroWid")),
            _ => null,
        };
    }

    /// <summary>
    /// A math run: its text with the math style of m:rPr (normal text, script, plain/bold/italic)
    /// and the resolved Word run properties of w:rPr.
    /// </summary>
    private static MathRun ParseRun(OpenXmlElement run, Context ctx)
    {
        // All m:t children are joined in order; a run without m:t yields an empty string, not
        // null.
        string text = string.Concat(run.Elements().Where(static e => e.LocalName == "t").Select(static e => e.InnerText));
        // Matched by namespace as well as name, so a w:rPr in the same run is never mistaken for
        // m:rPr.
        var mathProperties = run.Elements().FirstOrDefault(static e => e.LocalName == "rPr" && e.NamespaceUri == MathNamespace);
        // May be null; ResolveRunProperties then receives null and supplies the inherited
        // formatting.
        var wordProperties = run.Elements<W.RunProperties>().FirstOrDefault();
        // With no m:rPr at all, nor is off, the script is Roman and the style is Italic.
        var style = new MathRunStyle(
            Flag(mathProperties, "nor"),
            Val(Child(mathProperties, "scr")) switch
            {
                "script" => MathScript.Script,
                "fraktur" => MathScript.Fraktur,
                "double-struck" => MathScript.DoubleStruck,
                "sans-serif" => MathScript.SansSerif,
                "monospace" => MathScript.Monospace,
                _ => MathScript.Roman,
            },
            Val(Child(mathProperties, "sty")) switch
            {
                "p" => MathStyleKind.Plain,
                "b" => MathStyleKind.Bold,
                "bi" => MathStyleKind.BoldItalic,
                _ => MathStyleKind.Italic,
            });
        // Break stays null unless m:brk is present, which keeps "no break" distinct from a break
        // with no alignment point.
        return new MathRun(text, style, ctx.ResolveRunProperties(wordProperties))
        {
            Break = Child(mathProperties, "brk") is { } brk ? ReadBreak(brk) : null,
            Literal = Flag(mathProperties, "lit"),
        };
    }

    /// <summary>
    /// An absent brk, an absent alnAt or a non-integer value gives a break with a null alignment
    /// index, so m:box always gets a MathBreak object.
    /// </summary>
    private static MathBreak ReadBreak(OpenXmlElement? brk) =>
        new(int.TryParse(Attr(brk, "alnAt"), out int alignAt) ? alignAt : null);

    /// <summary>
    /// A missing argument element becomes MathArgument.Empty, so node constructors never receive
    /// null arguments.
    /// </summary>
    private static MathArgument Argument(OpenXmlElement parent, string name, Context ctx) =>
        Child(parent, name) is { } argument ? ToArgument(argument, ctx) : MathArgument.Empty;

    /// <summary>An argument's nodes, with its size change from m:argPr/m:argSz.</summary>
    private static MathArgument ToArgument(OpenXmlElement argument, Context ctx) =>
        new(ParseChildren(argument, ctx),
            int.TryParse(Val(Child(Child(argument, "argPr"), "argSz")), out int size) ? size : 0);

    /// <summary>
    /// Only direct MathRun entries are considered; a list that starts with a fraction but has a
    /// later run still takes that later run's properties.
    /// </summary>
    private static RunProperties? FirstRunStyle(IEnumerable<MathNode> nodes) =>
        nodes.OfType<MathRun>().FirstOrDefault()?.Properties;

    /// <summary>
    /// Returns the first matching child in any namespace, and null when the parent is null, which
    /// lets the calls chain through missing elements.
    /// </summary>
    private static OpenXmlElement? Child(OpenXmlElement? parent, string localName) =>
        parent?.Elements().FirstOrDefault(child => child.LocalName == localName);

    /// <summary>
    /// OpenXmlAttribute is a struct, so a missing attribute yields its default, whose Value is
    /// null, rather than throwing.
    /// </summary>
    private static string? Attr(OpenXmlElement? element, string localName) =>
        element?.GetAttributes().FirstOrDefault(attribute => attribute.LocalName == localName).Value;

    private static string? Val(OpenXmlElement? element) => Attr(element, "val");

    /// <summary>An on/off property: present without m:val, or with a true value, is on.</summary>
    private static bool Flag(OpenXmlElement? properties, string localName) =>
        Child(properties, localName) is { } flag && Val(flag) is null or "1" or "on" or "true";
}
