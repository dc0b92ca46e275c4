using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Lornetec.Docx.Common.Utilities;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Opc;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

internal sealed class Hyperlinks : IStep
{
    public void Scan(
        DocxDocument doc,
        FileScanBuilder report
    )
    {
        /* Pull every root-derived link surface into report directly. */
        var roots = EnumerateRoots(doc).ToList();

        /* Structural carrier first. */
        foreach (var (part, root) in roots)
        {
            // Scan lists every link it finds and never asks the policy.
            foreach (var link in EnumerateStructural(part, root))
            {
                report.Add(
                    new MetadataEntry.Hyperlink(link.Label)
                );
            }
        }

        /* Complex-field shape. */
        foreach (var (_, root) in roots)
        {
            foreach (var link in EnumerateComplex(root))
            {
                report.Add(
                    new MetadataEntry.Hyperlink(link.Label)
                );
            }
        }

        /* Simple-field shape. */
        foreach (var (_, root) in roots)
        {
            foreach (var link in EnumerateSimple(root))
            {
                report.Add(
                    new MetadataEntry.Hyperlink(link.Label)
                );
            }
        }
    }

    public void Clean(
        IPolicy policy,
        DocxDocument doc,
        FileCleaningBuilder report
    )
    {
        /* Structural-before-complex order mirrors Scan. */
        var unsupported = new HashSet<CleaningActionKind>();
        // Built once, so all three phases walk the same parts in the same order as Scan.
        var roots = EnumerateRoots(doc).ToList();

        foreach (var (part, root) in roots)
        {
            CleanStructural(policy, part, root, report, unsupported);
        }

        foreach (var (_, root) in roots)
        {
            CleanComplex(policy, root, report, unsupported);
        }

        foreach (var (_, root) in roots)
        {
            CleanSimple(policy, root, report, unsupported);
        }

        /* LimitedPolicySupport issues for every requested-but-
         * downgraded action, deduped, so the operator sees each
         * unsupported kind exactly once. */
        foreach (var kind in unsupported)
        {
            report.Add(
                new Issue.LimitedPolicySupport(
                    kind,
                    [MetadataKind.Hyperlinks]
                )
            );
        }
    }

    private static IEnumerable<(
        DocxPart part,
        XElement root
    )> EnumerateRoots(DocxDocument doc)
    {
        // The comments part can be null, and any part can lack an XML root; both are dropped
        // before the walk.
        var parts = doc
            .ContentParts.Concat(
                new DocxPart[] { (DocxPart)doc.MainDocxPart.CommentsPart }
            )
            .Select(part => (part, root: part?.XRoot))
            .Where(item => item.root is not null)
            .Select(item => (
                item.part,
                root: item.root!
            ));
        return parts;
    }

    private static void CleanStructural(
        IPolicy policy,
        DocxPart part,
        XElement root,
        FileCleaningBuilder report,
        HashSet<CleaningActionKind> unsupported
    )
    {
        // Materialised because the loop edits the tree; walking the lazy descendant sequence while
        // replacing elements would disturb the enumeration.
        foreach (var link in EnumerateStructural(part, root).ToList())
        {
            var entry = new MetadataEntry.Hyperlink(link.Label);
            var action = DowngradeUnsupported(
                policy.GetAction(report.Path, entry),
                unsupported
            );

            if (action is CleaningAction.Remove)
            {
                /* Splice the inline display content out first so the
                 * document keeps its visible text, then drop the
                 * wrapper element and the relationship it pointed at. */
                var inline = link.Element.Elements().ToArray();
                // Detaching the children first means the same nodes, not copies, are moved into
                // the wrapper's place, so the styles stripped on the next line are the ones left
                // in the document.
                inline.Remove();
                StripHeuristicStyles(inline);
                link.Element.ReplaceWith(inline);
                // CreateStructural yields only links with a non-empty id, so the relationship is
                // deleted for every removed structural link.
                if (!string.IsNullOrEmpty(link.RelId))
                {
                    part.DeleteRelationship(link.RelId);
                }
            }

            // Every link found is reported, whether it was kept or removed.
            report.Add(entry, action);
        }
    }

    private static void CleanComplex(
        IPolicy policy,
        XElement root,
        FileCleaningBuilder report,
        HashSet<CleaningActionKind> unsupported
    )
    {
        foreach (var link in EnumerateComplex(root).ToList())
        {
            var entry = new MetadataEntry.Hyperlink(link.Label);
            var action = DowngradeUnsupported(
                policy.GetAction(report.Path, entry),
                unsupported
            );

            if (action is CleaningAction.Remove)
            {
                /* Keep the cached display content, drop the field
                 * markers and the field code carrier. */
                var sepElement = link.Span.Sep.AssertNotNull();
                // Only the field markers and the instruction text go; the runs between separator
                // and end stay as plain visible text.
                link.Span.Begin.Remove();
                sepElement.Remove();
                link.Span.End.Remove();
                foreach (
                    var e in link.Span
                        .BetweenBeginAndSep.SelectMany(e =>
                            e.DescendantsAndSelf(W.instrText)
                        )
                        .ToList()
                )
                {
                    e.Remove();
                }
                // Runs that kept the cached result can still carry the link character style, so
                // that style is removed too.
                StripHeuristicStyles(link.Span.CachedContent);
            }

            report.Add(entry, action);
        }
    }

    private static void StripHeuristicStyles(
        IEnumerable<XElement> inline
    )
    {
        foreach (
            var r in inline
                .SelectMany(e => e.DescendantsAndSelf(W.rStyle))
                .ToList()
        )
        {
            // Only a run style whose value is "Hyperlink", in any letter case, is removed; every
            // other run style is kept.
            if (
                string.Equals(
                    r.Attribute(W.val)?.Value,
                    "Hyperlink",
                    StringComparison.OrdinalIgnoreCase
                )
            )
            {
                r.Remove();
            }
        }
    }

    private static void CleanSimple(
        IPolicy policy,
        XElement root,
        FileCleaningBuilder report,
        HashSet<CleaningActionKind> unsupported
    )
    {
        foreach (var link in EnumerateSimple(root).ToList())
        {
            var entry = new MetadataEntry.Hyperlink(link.Label);
            var action = DowngradeUnsupported(
                policy.GetAction(report.Path, entry),
                unsupported
            );

            if (action is CleaningAction.Remove)
            {
                var inline = link.Element.Elements().ToArray();
                inline.Remove();
                StripHeuristicStyles(inline);
                link.Element.ReplaceWith(inline);
            }

            report.Add(entry, action);
        }
    }

    /* Only Preserve and Remove are supported; every other action
     * downgrades to Remove and records the original kind into
     * unsupported (deduplicated by hash-set semantics across the
     * three clean phases). */
    private static CleaningAction DowngradeUnsupported(
        CleaningAction action,
        HashSet<CleaningActionKind> unsupported
    )
    {
        // Preserve and Remove pass through unchanged; any other action is replaced by Remove.
        if (action is CleaningAction.Preserve or CleaningAction.Remove)
        {
            return action;
        }

        // The set spans all three phases, so a kind requested for many links is still reported
        // once.
        unsupported.Add(action.ToKind());
        return new CleaningAction.Remove();
    }

    private sealed record StructuralLinkItem(
        XElement Element,
        string RelId,
        string Label
    );

    private sealed record SimpleFieldLinkItem(
        XElement Element,
        string Label
    );

    private sealed record ComplexFieldLinkItem(
        ComplexFieldSpan Span,
        string Label
    );

    private static IEnumerable<StructuralLinkItem> EnumerateStructural(
        DocxPart part,
        XElement root
    )
    {
        /*
         * Hyperlink relationships live in the carrier part's rels.
         * The walk pairs each `<w:hyperlink r:id>` with its target
         * via the carrier part's relationship index.
         */
        var rels = part.Relationships
            .Where(relationship => relationship.TypeMatches("http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink"))
            .ToDictionary(relationship => relationship.Id, relationship => relationship.ExternalUri?.ToString() ?? relationship.SerializedTarget);
        return root.Descendants(W.hyperlink)
            .BufferOne()
            .Select(link => CreateStructural(link, rels))
            .WhereNotNull();
    }

    private static StructuralLinkItem? CreateStructural(
        XElement link,
        IReadOnlyDictionary<string, string> rels
    )
    {
        var relId = link.Attribute(R.id)?.Value;
        if (string.IsNullOrEmpty(relId))
        {
            /* Anchor-only hyperlink (no r:id) -- skipped. */
            return null;
        }

        // A link whose id has no hyperlink relationship in this part is neither reported nor
        // cleaned.
        if (!rels.TryGetValue(relId, out var target))
        {
            /* Dangling r:id. Skip. */
            return null;
        }

        // Display text joins every text node under the link, so text split across several runs
        // comes out as one string.
        string displayText = link
            .Descendants(W.t)
            .Select(t => t.Value)
            .StringConcat();

        return new(link, relId, Label(displayText, target));
    }

    /*
     * In-DOM traversal of the <w:fldSimple> elements. The
     * simple-field shape is trivial; a single ExtractSimple helper
     * over the descendants is enough.
     */
    private static IEnumerable<SimpleFieldLinkItem> EnumerateSimple(
        XElement root
    ) =>
        root.Descendants(W.fldSimple)
            .BufferOne()
            .Select(ExtractSimple)
            .WhereNotNull();

    private static SimpleFieldLinkItem? ExtractSimple(XElement field)
    {
        // A missing instr attribute becomes an empty code, which has no tokens and so is not taken
        // as a link.
        string instr = field.Attribute(W.instr)?.Value ?? string.Empty;
        if (!TryExtractTargetFromFieldCode(instr, out var target))
        {
            return null;
        }
        /* Display text: concatenation of every <w:t> descendant
         * under the <w:fldSimple> (the cached field result). */
        string displayText = field.Descendants(W.t)
            .Select(t => t.Value)
            .StringConcat();
        return new(field, Label(displayText, target!));
    }

    /*
     * Complex-field shape: <w:fldChar w:fldCharType="begin"> +
     * <w:instrText> carrying "HYPERLINK &quot;url&quot; [\l ...]" +
     * <w:fldChar w:fldCharType="separate"> + result runs +
     * <w:fldChar w:fldCharType="end">.
     */
    private static IEnumerable<ComplexFieldLinkItem> EnumerateComplex(
        XElement root
    ) =>
        ComplexFieldEnumerator
            .Enumerate(root)
            .Select(TryExtractComplex)
            .WhereNotNull();

    private static ComplexFieldLinkItem? TryExtractComplex(
        ComplexFieldSpan span
    )
    {
        /* A span without a separator carries no cached result;
         * it is skipped. */
        if (span.Sep is null)
        {
            return null;
        }

        string instr = span
            .BetweenBeginAndSep.SelectMany(e =>
                e.DescendantsAndSelf(W.instrText)
            )
            .Select(e => e.Value)
            .StringConcat();
        // The instruction may be split over several instrText elements, so they are joined before
        // parsing.
        if (!TryExtractTargetFromFieldCode(instr, out var target))
        {
            return null;
        }

        string displayText = span
            .CachedContent.SelectMany(e => e.DescendantsAndSelf(W.t))
            .Select(t => t.Value)
            .StringConcat();
        return new(span, Label(displayText, target!));
    }

    /*
     * Accepts a HYPERLINK field code and returns its unquoted
     * leading target: the first Arg token after the command and
     * before any switch. Returns false when the instruction is not
     * a HYPERLINK or carries no leading target (e.g.
     * `HYPERLINK \l "_TocAppendix"` for an in-document anchor).
     */
    private static bool TryExtractTargetFromFieldCode(
        string code,
        out string? target
    )
    {
        target = null;
        var tokens = InstrTextTokenizer.Tokenize(code).ToList();
        // An empty or switch-led code has no leading Arg token and is rejected.
        if (tokens.FirstOrDefault() is not InstrTextToken.Arg commandToken)
        {
            return false;
        }
        // The command matches in any letter case, so "hyperlink" counts as well.
        if (!string.Equals(
                commandToken.Text,
                "HYPERLINK",
                StringComparison.OrdinalIgnoreCase
            ))
        {
            return false;
        }
        /* The HYPERLINK \l "anchor" form has no leading target URI:
         * only Arg tokens before the first Switch token count. */
        var firstArgAfterCommand = tokens
            .Skip(1)
            .TakeWhile(t => t is not InstrTextToken.Switch)
            .OfType<InstrTextToken.Arg>()
            .FirstOrDefault();
        // For `HYPERLINK \l "Top"` the switch comes before any Arg, so no target is found and the
        // field is skipped.
        if (firstArgAfterCommand?.Text is null)
        {
            return false;
        }
        target = Unquote(firstArgAfterCommand.Text);
        return true;
    }

    /// <summary>
    /// Only a matching pair of outer quotes is removed: "\"a.html\"" becomes "a.html", while a lone
    /// quote of length 1 is returned as is.
    /// </summary>
    private static string Unquote(string text)
    {
        /* Strip surrounding double-quotes. */
        if (text.Length >= 2 && text[0] == '"' && text[^1] == '"')
        {
            return text[1..^1];
        }
        return text;
    }

    /// <summary>
    /// Display text "Home" with target "page.html" gives "Home -&gt; page.html"; empty display text
    /// gives "page.html" alone.
    /// </summary>
    private static string Label(string displayText, string target)
    {
        /* Display-text + target (`displayText -> target`). The
         * combined form falls back to whichever component is
         * non-empty, then to a fixed sentinel. */
        if (string.IsNullOrEmpty(displayText))
        {
            return target ?? "Hyperlink";
        }

        return string.IsNullOrEmpty(target)
            ? displayText
            : $"{displayText} -> {target}";
    }
}
