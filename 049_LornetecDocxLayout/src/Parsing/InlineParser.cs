using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using OxWord = DocumentFormat.OpenXml.Wordprocessing;
using OxOffice2010 = DocumentFormat.OpenXml.Office2010.Word;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Parses paragraph inline content — runs, hyperlinks, bidi-override groups,
/// content controls and tracked-change wrappers — into the model.
/// </summary>
internal static class InlineParser
{
    /// <summary>
    /// Parses the direct inline children of <paramref name="parent"/> — a paragraph
    /// or a wrapper such as an <c>ins</c>/<c>del</c>/<c>moveFrom</c>/<c>moveTo</c>
    /// tracked-change element.
    /// </summary>
    internal static IReadOnlyList<Inline> ParseParagraphInlines(OpenXmlElement parent, string sourcePath,
        ParseContext ctx, RunPropertiesDelta? paragraphRunLayer,
        RevisionContext? revision = null, BidiScope? bidiScope = null)
    {
        var result = new List<Inline>();
        // contentIndex numbers content children in source paths, sdtIndex numbers content controls
        // on their own, and otherIndex numbers breaks and dropped elements, so one path index
        // never shifts another's.
        var contentIndex = 0;
        var sdtIndex = 0;
        var otherIndex = 0;

        foreach (var child in parent.ChildElements)
        {
            switch (child)
            {
                case OxWord.Run run:
                    // A single run can yield several inlines, so its results are appended rather
                    // than added as one.
                    result.AddRange(RunContentParser.ParseRun(run, $"{sourcePath}/r[{contentIndex++}]", ctx, paragraphRunLayer, revision));
                    break;

                case OxWord.RunTrackChangeType trackChange:
                {
                    // Recognised wrappers decorate their content; any other tracked-wrapper
                    // shape is recursed transparently with its content kept undecorated.
                    if (RevisionDecorator.RevisionWrapperKind(trackChange) is { } wrapperKind)
                    {
                        var (kind, wrapperName) = wrapperKind;
                        // The entered revision context is passed down, so every nested run, field
                        // and equation inherits this wrapper's author, date and kind.
                        var inner = RevisionDecorator.EnterRevision(revision, kind, trackChange.Author?.Value,
                            OoxmlToken.LenientDate(trackChange.Date));
                        result.AddRange(ParseParagraphInlines(trackChange, $"{sourcePath}/{wrapperName}[{contentIndex++}]", ctx,
                            paragraphRunLayer, inner, bidiScope));
                    }
                    else
                    {
                        ParseUnknownRevision(trackChange, $"{sourcePath}/{trackChange.LocalName}[{contentIndex++}]", ctx,
                            paragraphRunLayer, revision, bidiScope, result);
                    }
                    break;
                }

                // Office 2010 tracked wrappers have no recognised kind and always go through the
                // unknown-revision path, keeping their content undecorated.
                case OxOffice2010.RunTrackChangeType cfInsert:
                    ParseUnknownRevision(cfInsert, $"{sourcePath}/{cfInsert.LocalName}[{contentIndex++}]", ctx,
                        paragraphRunLayer, revision, bidiScope, result);
                    break;

                case SimpleField simpleField:
                    ParseSimpleField(simpleField, $"{sourcePath}/fldSimple[{contentIndex++}]", ctx, paragraphRunLayer,
                        revision, bidiScope, result);
                    break;

                // A w:fldSimple that did not decode as SimpleField is matched by its
                // literal namespace and name and re-read from its markup.
                case { NamespaceUri: "http://schemas.openxmlformats.org/wordprocessingml/2006/main", LocalName: "fldSimple" }:
                    // The wrapper is rebuilt from its outer markup so it decodes as a typed
                    // SimpleField before it reaches the field reader.
                    ParseSimpleField(new SimpleField(child.OuterXml), $"{sourcePath}/fldSimple[{contentIndex++}]", ctx,
                        paragraphRunLayer, revision, bidiScope, result);
                    break;

                case SdtRun sdtRun:
                {
                    // The sdt index advances even when the control is empty, so later controls
                    // keep stable paths.
                    var sdtPath = $"{sourcePath}/sdt[{sdtIndex++}]";
                    var sdtContent = sdtRun.GetFirstChild<SdtContentRun>();
                    // A missing or childless content wrapper only yields an Info diagnostic;
                    // nothing is added to the output.
                    if (sdtContent is null || !sdtContent.ChildElements.Any())
                    {
                        ctx.Diagnostics.Add(new Diagnostic("content-control-empty", DiagnosticSeverity.Info,
                            "A run-level content control did not contain layout content.", sdtPath));
                        break;
                    }

                    // bidiScope is inherited.
                    result.AddRange(ParseParagraphInlines(sdtContent, sdtPath, ctx, paragraphRunLayer, revision, bidiScope));
                    break;
                }

                case OxWord.Hyperlink hyperlink:
                {
                    // A hyperlink is a grouping wrapper: its runs are flattened into the
                    // paragraph inline stream. A same-document anchor link without a
                    // relationship id drops the hyperlink styling when its anchor is not a
                    // known bookmark or when it sits inside a TOC field result.
                    var linkContext = hyperlink.Anchor?.Value is { Length: > 0 } lhAnchor &&
                        hyperlink.Id?.Value is null &&
                        (!ctx.BookmarkNames.Contains(lhAnchor) || ctx.FieldReader.IsInsideTocFieldResult())
                        ? ctx with { SuppressHyperlinkStyle = true }
                        : ctx;
                    // Only the hyperlink subtree sees the suppression flag, because the
                    // with-expression copies the context and leaves siblings untouched.
                    result.AddRange(ParseParagraphInlines(hyperlink, $"{sourcePath}/hyperlink[{contentIndex++}]", linkContext,
                        paragraphRunLayer, revision, bidiScope));
                    break;
                }

                case OxWord.BidirectionalOverride bdo:
                    // An override scope is marked true and an embedding scope false; each links to
                    // the enclosing scope so nesting is kept.
                    result.AddRange(ParseParagraphInlines(bdo, $"{sourcePath}/bdo[{contentIndex++}]", ctx,
                        paragraphRunLayer, revision, new BidiScope(true, IsRightToLeft(bdo.Val?.InnerText), bidiScope)));
                    break;

                case OxWord.BidirectionalEmbedding embedding:
                    result.AddRange(ParseParagraphInlines(embedding, $"{sourcePath}/dir[{contentIndex++}]", ctx,
                        paragraphRunLayer, revision, new BidiScope(false, IsRightToLeft(embedding.Val?.InnerText), bidiScope)));
                    break;

                case OxWord.CustomXmlRun customXml:
                    // A customXml run is a pure grouping wrapper, exactly like an sdtRun;
                    // its content children are parsed as inline content.
                    result.AddRange(ParseParagraphInlines(customXml, $"{sourcePath}/customXml[{contentIndex++}]", ctx,
                        paragraphRunLayer, revision, bidiScope));
                    break;

                // w:smartTag is matched by its literal namespace and name and
                // flattened transparently through a content wrapper.
                case { NamespaceUri: "http://schemas.openxmlformats.org/wordprocessingml/2006/main", LocalName: "smartTag" }:
                    // Wrapping the inner markup in an SdtContentRun lets the smartTag's children
                    // decode as typed inline elements and go through the normal switch.
                    result.AddRange(ParseParagraphInlines(new SdtContentRun { InnerXml = child.InnerXml },
                        $"{sourcePath}/smartTag[{contentIndex++}]", ctx, paragraphRunLayer, revision, bidiScope));
                    break;

                // Property elements carry no inline content.
                case OxWord.ParagraphProperties or OxWord.CustomXmlProperties:
                    break;

                case { NamespaceUri: "http://schemas.openxmlformats.org/officeDocument/2006/math", LocalName: "oMath" or "oMathPara" }:
                {
                    // Inline equation — delegated to MathParser.
                    var mathPath = $"{sourcePath}/{child.LocalName}[{contentIndex++}]";
                    // Run properties inside the equation resolve against the paragraph layer and
                    // hyperlink flag, and revision decoration is applied to them too.
                    var mathCtx = new MathParser.Context(ctx.Diagnostics, mathPath, rpr =>
                    {
                        var resolved = RunPropertyResolver.ResolveRunProperties(rpr, ctx.StyleResolver, paragraphRunLayer,
                            ctx.SuppressHyperlinkStyle);
                        return revision is { } decoration
                            ? RevisionDecorator.ApplyRevisionDecoration(resolved, decoration)
                            : resolved;
                    });
                    Inline math = child.LocalName == "oMath"
                        ? MathParser.ParseOMath(child, mathCtx)
                        : MathParser.ParseOMathPara(child, mathCtx);
                    // The equation itself also gets a revision marker, not just the runs it
                    // contains.
                    result.Add(revision is { } rv ? math with { Revision = RevisionDecorator.MarkerFor(rv) } : math);
                    break;
                }

                case { NamespaceUri: "http://schemas.openxmlformats.org/wordprocessingml/2006/main", LocalName: "br" }:
                {
                    // A break is wrapped in its own run and parsed as run content.
                    // A break that did not decode as w:br is re-read from its markup.
                    OxWord.Run breakRun;
                    // A typed break is cloned because the element still belongs to the source tree
                    // and cannot be attached to a second parent.
                    if (child is OxWord.Break legacyBreak)
                        breakRun = new OxWord.Run((OxWord.Break)legacyBreak.CloneNode(true));
                    else
                    {
                        breakRun = new OxWord.Run();
                        breakRun.InnerXml = child.OuterXml;
                    }
                    // Breaks use otherIndex, so adding a break does not renumber the content
                    // children around it.
                    result.AddRange(RunContentParser.ParseRun(breakRun, $"{sourcePath}/br[{otherIndex++}]", ctx,
                        paragraphRunLayer, revision));
                    break;
                }

                default:
                    // A marker that carries no content of its own is bookkeeping, not
                    // content — reporting it as dropped content would alarm
                    // consumers about text we did not lose.
                    if (!OoxmlMarkup.IsContentlessMarker(child))
                        ctx.Diagnostics.Add(new Diagnostic(
                            "paragraph-content-unsupported", DiagnosticSeverity.Warning,
                            $"Unsupported paragraph content '{child.LocalName}' was dropped.",
                            $"{sourcePath}/{child.LocalName}[{otherIndex++}]"));
                    // Only reported elements consume otherIndex, so contentless markers leave no
                    // gaps.
                    break;
            }
        }

        // Stamp every inline whose BidiScope is still unset with the enclosing scope.
        if (bidiScope is not null)
            for (var i = 0; i < result.Count; i++)
                if (result[i].BidiScope is null)
                    // Inlines of a nested wrapper were already stamped with their own,
                    // innermost scope; only scopeless inlines are stamped here.
                    result[i] = result[i] with { BidiScope = bidiScope };

        return result;
    }

    private static bool IsRightToLeft(string? value) =>
        string.Equals(value, "rtl", StringComparison.OrdinalIgnoreCase);

    // Simple fields (w:fldSimple) are handed to the field reader; their result
    // content is parsed back through this parser with a field-scoped reader.
    private static void ParseSimpleField(SimpleField simpleField, string sourcePath, ParseContext ctx,
        RunPropertiesDelta? paragraphRunLayer, RevisionContext? revision, BidiScope? bidiScope, List<Inline> result)
    {
        var fieldProperties = RunPropertyResolver.ResolveFieldProperties(simpleField, ctx.StyleResolver, paragraphRunLayer);
        // The result count is recorded before the field adds output, so decoration reaches only
        // the inlines this field produced.
        var synthesisStart = result.Count;
        ctx.FieldReader.HandleSimpleField(simpleField, fieldProperties, sourcePath, result,
            field => ParseParagraphInlines(field, sourcePath,
                ctx with { FieldReader = FieldReader.ForSimpleFieldResult(ctx.FieldReader, field) },
                paragraphRunLayer, revision, bidiScope).ToList());
        // Result runs parsed with the revision already carry it; only undecorated synthesized
        // inlines from index synthesisStart on are decorated here.
        if (revision is { } rv)
            RevisionDecorator.ApplyRevisionToUndecorated(result, synthesisStart, rv);
    }

    /// <summary>
    /// An unrecognised revision wrapper: keep its content rather than
    /// lose it, with an Info diagnostic (never a silent drop).
    /// </summary>
    private static void ParseUnknownRevision(OpenXmlElement wrapper, string sourcePath, ParseContext ctx,
        RunPropertiesDelta? paragraphRunLayer, RevisionContext? revision, BidiScope? bidiScope, List<Inline> result)
    {
        ctx.Diagnostics.Add(new Diagnostic(
            "revision-wrapper-unknown", DiagnosticSeverity.Info,
            $"An unrecognised tracked-change wrapper '{wrapper.LocalName}' was treated as transparent; " +
            "its content was kept undecorated.", sourcePath));
        // The outer revision is passed on unchanged, so content inside an unknown wrapper inside a
        // known one keeps the outer decoration.
        result.AddRange(ParseParagraphInlines(wrapper, sourcePath, ctx, paragraphRunLayer, revision, bidiScope));
    }
}
