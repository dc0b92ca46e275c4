namespace Lornetec.Bind.Pdf;

using System.Text;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

/// <summary>Removes marked content that would still carry hidden text or imagery after redaction. This covers content inside
/// <c>BDC /OC</c> spans whose group is off, forms whose own <c>/OC</c> is off, and <c>/ActualText</c>, <c>/Alt</c> and <c>/E</c>
/// replacement text on spans that touch a redaction region. XObject and property resources that are no longer drawn are
/// unregistered after the edits are committed.</summary>
public sealed class MarkedContentEditStep : IPageEditStep
{
    /// <summary>Property keys that can hold recoverable replacement text.</summary>
    static readonly string[] ReplacementTextKeys = ["/ActualText", "/Alt", "/E"];

    public string Id => "markedContent";

    public StepOutcome Apply(PageEditContext context, CancellationToken ct)
    {
        // Off layers are only considered when the cleaning plan asks for them; otherwise only
        // replacement text near redactions is handled.
        var offLayers = context.Plan.Cleaning.OffLayers ? new OptionalContent(context.Doc) : null;
        RedactionRegions regions = RedactionRegions.For(context, cropBands: true);
        if ((offLayers == null || !offLayers.Any) && regions.IsEmpty)
            return new StepOutcome.Unchanged();

        if (PageContent.Lex(context, out var bytes, out var ops) is { } lexRefusal)
            return lexRefusal;

        if (offLayers != null && offLayers.Any)
        {
            // An annotation appearance that reaches an off layer cannot be cleaned by this step.
            var annotations = context.Page.Annots?.Items.OfType<QPdfDict>()
                ?? [];
            // Annotations whose own /OC is off are skipped here; only a shown annotation whose
            // appearance reaches an off group causes a refusal.
            if (annotations.Where(annotation => !offLayers.IsOff(annotation.GetValueOrDefault<QPdfObject>("/OC")))
                       .SelectMany(OptionalContent.Appearances)
                       .Any(appearance => offLayers.FormReachesOff(appearance)))
                return new StepOutcome.Refused("offLayerInForm", "annotation appearance");
        }

        var resources = context.Page.GetHandle().GetInheritedOrDefault<QPdfDict>("/Resources");
        var properties = resources?.GetValueOrDefault<QPdfDict>("/Properties");
        var xObjects = resources?.GetValueOrDefault<QPdfDict>("/XObject");

        // Span extents are only measured when there is a region to test against, so replacement
        // text is never stripped on a page without regions.
        var extents = regions.IsEmpty ? null : new SpanExtents(context.Source, context.Redaction.Page);
        var edits = new ContentEdits(ops);
        var removed = new List<RemovedItem>();
        var removedXObjects = new HashSet<string>();
        var strippedProperties = new HashSet<string>();
        var usedProperties = new HashSet<string>();
        var usedXObjects = new HashSet<string>();

        // Number of drawing operators removed from off spans.
        var removedCount = 0;

        // Marked content is nested; each span remembers whether it is off and the q depth and text state it opened in.
        var spans = new Stack<(bool Off, int Depth, bool Text)>();
        var depth = 0;
        var offDepth = 0;
        var inText = false;

        // The index of the operator that opened the current path, or -1 outside one.
        var pathStart = -1;

        // Whether a clip operator has arrived since the current path opened.
        var clipPending = false;

        // The paints, keyed by operator index, read once on the first clip that needs them.
        Dictionary<int, ContentEvent.Paint>? paints = null;
        for (var i = 0; i < ops.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            var op = ops[i];
            // Whether the operator being judged sits inside a `BDC /OC` span whose group is off.
            var offSpan = offDepth > 0;

            switch (op.Name)
            {
                case "BDC":
                case "BMC":
                {
                    // BMC carries no properties, and a BDC with other than two operands is not
                    // resolved, so neither can be off or carry replacement text.
                    var sp = op.Name == "BDC" && op.Operands.Count == 2 ? ResolveProperties(op.Operands[1], properties) : null;
                    // Only a named /Properties entry is tested against the off groups; an inline
                    // dictionary never marks a span off.
                    var off = offLayers != null && offLayers.Any && op.Operands[0].Text == "/OC"
                        && sp?.Named is { } group && offLayers.IsOff(group);
                    // Every span is pushed, off or not, so each EMC pops the span it actually
                    // closes.
                    spans.Push((off, depth, inText));
                    if (off) offDepth++;

                    if (sp != null && extents != null && sp.HasAny(ReplacementTextKeys) && extents.Touches(
                        op.Operands[0].Text, sp, regions))
                    {
                        // An inline span already queued by another step is left to that step.
                        if (sp.Inline == null || !ContentEdits.QueuedByAnother(context.Edits, ops, i))
                        {
                            // The named entry is dropped from /Properties after commit, so a
                            // dictionary also reached from another page or form is refused rather
                            // than rewritten.
                            if (sp.Named != null && NamedTextSharedElsewhere(context, op.Operands[1].Text))
                                return new StepOutcome.Refused("sharedNamedReplacementText", op.Operands[1].Text);
                            // The span is rewritten with its properties inline, minus the replacement text.
                            var tag = Encoding.Latin1.GetString(bytes, op.Operands[0].Start, op.Operands[0].End - op.Operands[0].Start);
                            edits.Replace(i, i, tag + " " + sp.InlineWithout(ReplacementTextKeys, bytes) + " BDC");
                            removed.Add(new RemovedItem(context.Redaction.Page, RemovedKind.AlternateText, "marked content"));
                            if (sp.Named != null)
                            {
                                strippedProperties.Add(op.Operands[1].Text);
                                edits.ClaimNamedText(i);
                                RewriteBackstop.For(context.Doc).Stripped(context.Doc, context.Redaction.Page, sp.Named);
                            }
                            // Leaving early keeps this name out of usedProperties, so the stripped
                            // entry can be unregistered unless another span still names it.
                            break;
                        }
                    }

                    if (sp?.Named != null)
                        usedProperties.Add(op.Operands[1].Text);
                    break;
                }
                case "EMC":
                {
                    // A stray EMC with no open span is ignored.
                    if (spans.Count <= 0) break;
                    var span = spans.Pop();
                    if (!span.Off) break;
                    offDepth--;

                    // An off span must close at the q depth and text-object state it opened in;
                    // otherwise the step refuses.
                    if (span.Depth != depth || span.Text != inText)
                        return new StepOutcome.Refused("unbalancedOffLayer", $"op {i}");
                    break;
                }
                case "q": depth++; break;
                case "Q": depth--; break;
                case "BT": inText = true; break;
                case "ET": inText = false; break;
                case "re":
                case "m":
                    // The first operator of the path opens the build.
                    if (pathStart < 0) pathStart = i;
                    break;
                case "W*" or "W": clipPending = true; break;
                case "B*" or "f*" or "b*" or "B" or "F" or "S" or "b" or "f" or "n" or "s":
                    // An "n" with no pending clip paints nothing and is left alone; a path opened
                    // by an operator other than re or m is never edited.
                    if (offSpan && pathStart >= 0 && (op.Name != "n" || clipPending))
                    {
                        // The path is rewritten as one range, so any non-path operator inside it
                        // forces a refusal.
                        if (clipPending && !PathScanner.PathOnly(ops, pathStart, i - 1))
                            return new StepOutcome.Refused("pathInterleaved", $"op {i}");
                        if (clipPending)
                        {
                            // The page is scanned at most once, and only if a hidden clip needs
                            // its paint.
                            paints ??= PathScanner.Scan(ops, Affine.Identity, resources)
                                .OfType<ContentEvent.Paint>().ToDictionary(p => p.Op);
                            if (!paints.TryGetValue(i, out var paint))
                                return new StepOutcome.Refused("hiddenClipUnread", $"op {i}");

                            if (PathEditStep.ClipReaches(paint, ops, regions))
                                edits.Replace(pathStart, i, PathEditStep.KeptClip(paint, ops, bytes, regions) ?? "0 0 0 0 re W n");
                            else if (op.Name != "n")
                                // The clip is kept as written; only the paint is dropped.
                                edits.Replace(pathStart, i, Encoding.Latin1.GetString(bytes, ops[pathStart].Start, ops[i - 1].End - ops[pathStart].Start) + " n");
                        }
                        else
                            edits.Remove(pathStart, i);
                        // An "n" removes no drawing, so it is not counted.
                        if (op.Name != "n") removedCount++;
                    }
                    // Any painting operator ends the path, whether or not it was edited.
                    pathStart = -1; clipPending = false;
                    break;
                case "BI" or "Tj" or "TJ" or "sh":
                    if (!offSpan) break;
                    edits.Remove(i, i);
                    removedCount++;
                    break;
                case "'":
                    // Reads as T* Tj: left as a quote the operand would still be shown on the next line.
                    if (!offSpan) break;
                    // T* keeps the line advance, so later text on the page stays where it was.
                    edits.Replace(i, i, "T*");
                    removedCount++;
                    break;
                case "\"":
                    // Reads as Tw Tc T* Tj: the string would still be shown after the spacing is set.
                    if (!offSpan || op.Operands.Count != 3) break;
                    // For example "2 1 (x) \"" becomes "2 Tw 1 Tc T*", keeping both spacings and
                    // the line advance.
                    edits.Replace(i, i, PageContent.Num(op.Num(0)) + " Tw " + PageContent.Num(op.Num(1)) + " Tc T*");
                    removedCount++;
                    break;
                case "Do":
                {
                    if (op.Operands.Count != 1) break;
                    // A form drawn inside an off span, or one whose own /OC is off, is dropped whole.
                    var name = op.Operands[0].Text;
                    var formOff = offLayers != null && offLayers.Any
                        && xObjects?.GetValueOrDefault<QPdfStream>(name) is { } form
                        && offLayers.IsOff(form.GetDict().GetValueOrDefault<QPdfObject>("/OC"));
                    if (offSpan || formOff)
                    {
                        edits.Remove(i, i);
                        removedXObjects.Add(name);
                        removedCount++;
                        break;
                    }

                    // A form drawn on a visible layer that reaches off content inside cannot be
                    // edited from this page's content, so the page is refused.
                    if (offLayers != null && offLayers.Any && xObjects?.GetValueOrDefault<QPdfStream>(name) is { } drawn
                        && offLayers.FormReachesOff(drawn))
                        return new StepOutcome.Refused("offLayerInForm", $"op {i} {name}");

                    usedXObjects.Add(name);
                    break;
                }
            }
        }

        // Nothing is recorded until the edits are queued; a queue conflict refuses the whole step.
        if (edits.Any && edits.Queue(context.Edits) is { } queueRefusal)
            return new StepOutcome.Refused(queueRefusal, null);
        if (removedCount > 0)
            removed.Add(new RemovedItem(context.Redaction.Page, RemovedKind.OffLayer, $"{removedCount} objects"));

        // A form that is still drawn elsewhere on the page keeps its resource entry.
        removedXObjects.ExceptWith(usedXObjects);
        // Resources are unregistered only after commit, while the uncommitted content still names
        // them.
        if (removedXObjects.Count > 0)
            context.Edits.AfterCommit(() => RemoveResources(context, "/XObject", removedXObjects));

        // Likewise a properties entry that another span still names.
        strippedProperties.ExceptWith(usedProperties);
        if (strippedProperties.Count > 0)
            context.Edits.AfterCommit(() => RemoveResources(context, "/Properties", strippedProperties));

        // Alternate text in the structure tree is stripped for marked content identifiers that
        // touch a region.
        var structureCount = extents == null ? 0 : StructTreeText.Strip(context.Doc, context.Page.GetHandle(), extents.TouchedMcids(regions));
        if (structureCount > 0)
            removed.Add(new RemovedItem(context.Redaction.Page, RemovedKind.AlternateText, $"{structureCount} structure elements"));

        if (!edits.Any && removedXObjects.Count == 0 && strippedProperties.Count == 0 && structureCount == 0)
            return new StepOutcome.Unchanged();
        return new StepOutcome.Edited(new RewriteStats(0, 0, 0, removedCount), removed);
    }

    /// <summary>Removes <paramref name="names"/> from the page's resource dictionary under <paramref name="key"/>, working on an
    /// editable copy of the resources and a clone of that dictionary.</summary>
    static void RemoveResources(PageEditContext context, string key, HashSet<string> names)
    {
        var pageResources = context.Page.CopyResourcesForEdit();
        // The cloned dictionary is edited and put back, so the removal lands only in this page's
        // editable resources.
        var entries = pageResources.GetKey<QPdfDict>(key).Clone();
        foreach (var name in names)
            entries.RemoveKey(name);
        pageResources.ReplaceKey(key, entries);
    }

    /// <summary>Whether another page, or any form XObject, of the original document reaches the same properties dictionary that
    /// <paramref name="name"/> resolves to on the redacted page.</summary>
    static bool NamedTextSharedElsewhere(PageEditContext context, string name)
    {
        // The original document is consulted when present, since the working document may already
        // carry edits.
        var doc = RewriteBackstop.For(context.Doc).Original ?? context.Doc;
        // Redaction page numbers are one-based; page 3 is index 2.
        var page = doc.GetPage(context.Redaction.Page - 1).GetHandle();
        var handle = PropertyHandles(page, name).FirstOrDefault();
        if (handle == null) return false;
        var own = page.GetId();
        if (doc.EnumeratePages().Select(p => p.GetHandle()).Where(p => p.GetId() != own).Any(p =>
            p.GetInheritedOrDefault<QPdfDict>("/Resources")?.GetValueOrDefault<QPdfDict>("/Properties") is { } props
            && props.GetKeys().Any(k => PropertyHandles(p, k).Contains(handle))))
            return true;

        // Forms carry their own /Resources, which may hold the same dictionaries.
        var size = doc.Trailer.GetValueOrDefault<QPdfInteger>("/Size")?.Value ?? 0;
        for (var number = 1; number < size; number++)
        {
            if (doc.GetObject(number, 0) is not QPdfStream stream
                || stream.GetDict().GetValueOrDefault<QPdfName>("/Subtype")?.Value != "/Form"
                || stream.GetDict().GetValueOrDefault<QPdfDict>("/Resources") is not { } formResources)
                continue;
            var formProperties = formResources.GetValueOrDefault<QPdfDict>("/Properties");
            var candidates = new QPdfObject[] { formResources, formProperties }
                .Concat(formProperties?.GetKeys().Select(key => formProperties.GetKey(key)) ?? []);
            // Only indirect objects have identities, so only they can be shared with the redacted
            // page.
            if (candidates.Where(o => o is not null && o.IsIndirect()).Select(o => o.GetId()).Contains(handle))
                return true;
        }
        return false;
    }

    /// <summary>The indirect handles of the properties entry <paramref name="key"/> as it resolves for <paramref name="page"/>:
    /// the entry itself, the /Properties dictionary and the /Resources dictionary, plus the ancestor that carries /Resources when it
    /// is inherited. Empty when the entry does not resolve.</summary>
    static List<QPdfObjectId> PropertyHandles(QPdfDict page, string key)
    {
        var handles = new List<QPdfObjectId>();

        // /Resources is inheritable, so the copy is collected where it resolves rather than where it is spelled.
        var holder = page;
        // At most 64 parent hops, so a cyclic /Parent chain cannot loop forever.
        for (var hops = 0; !holder.HasKey("/Resources") && holder.GetValueOrDefault<QPdfDict>("/Parent") is { } parent && hops++ < 64; )
            holder = parent;

        if (holder.GetValueOrDefault<QPdfDict>("/Resources") is not { } pageResources
            || pageResources.GetValueOrDefault<QPdfDict>("/Properties") is not { } pageProperties
            || pageProperties.GetValueOrDefault<QPdfDict>(key) is not { } entry) return handles;
        foreach (var item in new QPdfObject[] { entry, pageProperties, pageResources })
            if (item.IsIndirect()) handles.Add(item.GetId());
        // An inherited /Resources is shared through its ancestor, so the ancestor counts as a
        // handle too.
        if (holder.GetId() != page.GetId()) handles.Add(holder.GetId());
        return handles;
    }

    /// <summary>The marked-content properties operand: inline, or a name into the page's /Properties.</summary>
    static SpanProperties? ResolveProperties(Operand operand, QPdfDict? properties) => operand.Kind switch
    {
        OperandKind.Name when properties?.GetValueOrDefault<QPdfDict>(operand.Text) is { } named => new SpanProperties(null, named),
        OperandKind.Dict => new SpanProperties(operand, null),
        _ => null,
    };
}
