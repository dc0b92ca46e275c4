/*
 * Turns one WordprocessingML run into the layout model's list of inlines. It first resolves the
 * run's effective formatting from styles and the paragraph run layer, then decorates it for
 * revisions. It then walks the run's children in order, handing each kind to a text, flow-control,
 * note-reference, field or drawing reader, and appends what they return to one shared result list.
 * The field reader carries field state across calls, so instruction text and field characters can
 * be consumed instead of shown. Finally, drawing-like inlines without a style inherit the run
 * formatting, and every inline gets the run's revision marker.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using Break = Lornetec.Docx.Layout.Model.Break;
using PositionalTab = Lornetec.Docx.Layout.Model.PositionalTab;
using RunProperties = Lornetec.Docx.Layout.Model.RunProperties;
using SoftHyphen = Lornetec.Docx.Layout.Model.SoftHyphen;

namespace Lornetec.Docx.Layout.Parsing;

internal static class RunContentParser
{
    /// <summary>
    /// When revision is given, the formatting is decorated for it and its marker is stamped on
    /// every inline; when it is absent, a tracked formatting change on the run takes its place.
    /// </summary>
    internal static IReadOnlyList<Inline> ParseRun(Run run, string sourcePath, ParseContext ctx, RunPropertiesDelta paragraphRunLayer, RevisionContext? revision = null)
    {
        FieldReader fields = ctx.FieldReader;
        List<Inline> results = new List<Inline>();
        // Formatting is resolved once per run and shared by every child, so it never varies within
        // one run.
        RunProperties effective = RunPropertyResolver.ResolveRunProperties(run, ctx.StyleResolver, paragraphRunLayer, ctx.SuppressHyperlinkStyle);
        if (revision.HasValue)
        {
            effective = RevisionDecorator.ApplyRevisionDecoration(effective, revision.Value);
        }

        // This is checked only when no revision context applies, and it takes the last non-null
        // rPrChange among the run's property elements.
        RunPropertiesChange? trackedFormatChange = revision is null ? run.Elements<DocumentFormat.OpenXml.Wordprocessing.RunProperties>().Select(rPr => rPr.RunPropertiesChange).LastOrDefault(c => c is not null) : null;
        if (trackedFormatChange is not null)
        {
            // A formatting change recolors the whole run with the formatting-change revision color
            // and clears the automatic-color flag.
            RunProperties formatting = effective with { Color = RevisionColors.FormattingChange, AutomaticColor = false };
            effective = formatting;
        }

        // All three readers share the field reader and the final effective properties, so every
        // inline they build carries the decorated formatting.
        TextRunReader textReader = new TextRunReader(fields, effective, sourcePath);
        RunFlowControlReader flowReader = new RunFlowControlReader(fields, effective, sourcePath);
        NoteReferenceReader noteReader = new NoteReferenceReader(fields, effective, sourcePath, ctx.CurrentNoteId, ctx.Diagnostics);
        // This counter supplies source-path indices. Only emitted instruction text, field
        // characters, AlternateContent and unsupported elements advance it, so text, tabs and
        // breaks do not shift these indices.
        int inlineIndex = 0;
        foreach (OpenXmlElement child in run.ChildElements)
        {
            switch (child)
            {
                case DocumentFormat.OpenXml.Wordprocessing.Text text:
                    // Empty text still passes through the reader, but its result is discarded, so
                    // it never contributes an inline.
                    if (text.Text.Length <= 0)
                    {
                        textReader.ReadText(text);
                        break;
                    }

                    TextRun? textRun = textReader.ReadText(text);
                    if (textRun is not null)
                    {
                        // A text run that contains literal tab characters is split into separate
                        // inlines around them.
                        results.AddRange(TextRunReader.SplitLiteralTabs(textRun));
                    }

                    break;
                case DocumentFormat.OpenXml.Wordprocessing.DeletedText deletedText:
                    if (deletedText.Text.Length <= 0)
                    {
                        textReader.ReadDeletedText(deletedText);
                        break;
                    }

                    TextRun? deletedTextRun = textReader.ReadDeletedText(deletedText);
                    if (deletedTextRun is not null)
                    {
                        results.AddRange(TextRunReader.SplitLiteralTabs(deletedTextRun));
                    }

                    break;
                case DocumentFormat.OpenXml.Wordprocessing.FieldCode instruction:
                    // Instruction text goes to the field reader first; it is kept as visible text
                    // only when the reader does not consume it and it is non-empty, and only then
                    // does the index advance.
                    if (!fields.ConsumeInstructionText(instruction.Text, effective.Vanish, effective) && instruction.Text.Length > 0)
                    {
                        results.Add(new TextRun(instruction.Text, effective)
                        {
                            SourcePath = $"{sourcePath}/instrText[{inlineIndex++}]"
                        });
                    }

                    break;
                case DocumentFormat.OpenXml.Wordprocessing.DeletedFieldCode deletedInstruction:
                    if (!fields.ConsumeInstructionText(deletedInstruction.Text, effective.Vanish, effective) && deletedInstruction.Text.Length > 0)
                    {
                        results.Add(new TextRun(deletedInstruction.Text, effective)
                        {
                            SourcePath = $"{sourcePath}/delInstrText[{inlineIndex++}]"
                        });
                    }

                    break;
                case DocumentFormat.OpenXml.Wordprocessing.FieldChar fieldChar:
                    // The field reader updates its field state and may append inlines to results
                    // itself.
                    fields.HandleFieldChar(fieldChar, effective, $"{sourcePath}/fldChar[{inlineIndex++}]", results);
                    break;
                case DocumentFormat.OpenXml.Wordprocessing.TabChar:
                {
                    // Each reader may return null, in which case the element contributes nothing
                    // to the result.
                    Tab? tab = flowReader.ReadTab();
                    if (tab is not null)
                    {
                        results.Add(tab);
                    }

                    break;
                }
                case DocumentFormat.OpenXml.Wordprocessing.PositionalTab positionalTab:
                {
                    PositionalTab? posTab = flowReader.ReadPositionalTab(positionalTab);
                    if (posTab is not null)
                    {
                        results.Add(posTab);
                    }

                    break;
                }
                case DocumentFormat.OpenXml.Wordprocessing.Break lineBreak:
                {
                    Break? breakInline = flowReader.ReadBreak(lineBreak);
                    if (breakInline is not null)
                    {
                        results.Add(breakInline);
                    }

                    break;
                }
                case DocumentFormat.OpenXml.Wordprocessing.CarriageReturn:
                {
                    Break? returnBreak = flowReader.ReadCarriageReturn();
                    if (returnBreak is not null)
                    {
                        results.Add(returnBreak);
                    }

                    break;
                }
                case DocumentFormat.OpenXml.Wordprocessing.NoBreakHyphen:
                {
                    TextRun? hyphen = textReader.ReadNoBreakHyphen();
                    if (hyphen is not null)
                    {
                        results.Add(hyphen);
                    }

                    break;
                }
                case DocumentFormat.OpenXml.Wordprocessing.SymbolChar symbolChar:
                {
                    TextRun? symbol = textReader.ReadSymbol(symbolChar);
                    if (symbol is not null)
                    {
                        results.Add(symbol);
                    }

                    break;
                }
                case DocumentFormat.OpenXml.Wordprocessing.SoftHyphen:
                {
                    SoftHyphen? softHyphen = flowReader.ReadSoftHyphen();
                    if (softHyphen is not null)
                    {
                        results.Add(softHyphen);
                    }

                    break;
                }
                case DocumentFormat.OpenXml.Wordprocessing.FootnoteReference footnoteReference:
                {
                    NoteReferenceModel? reference = noteReader.ReadFootnoteReference(footnoteReference);
                    if (reference is not null)
                    {
                        results.Add(reference);
                    }

                    break;
                }
                case DocumentFormat.OpenXml.Wordprocessing.FootnoteReferenceMark:
                {
                    NoteReferenceModel? mark = noteReader.ReadFootnoteReferenceMark();
                    if (mark is not null)
                    {
                        results.Add(mark);
                    }

                    break;
                }
                case DocumentFormat.OpenXml.Wordprocessing.EndnoteReference endnoteReference:
                {
                    NoteReferenceModel? endnoteReference2 = noteReader.ReadEndnoteReference(endnoteReference);
                    if (endnoteReference2 is not null)
                    {
                        results.Add(endnoteReference2);
                    }

                    break;
                }
                case DocumentFormat.OpenXml.Wordprocessing.EndnoteReferenceMark:
                {
                    NoteReferenceModel? endnoteMark = noteReader.ReadEndnoteReferenceMark();
                    if (endnoteMark is not null)
                    {
                        results.Add(endnoteMark);
                    }

                    break;
                }
                // Properties were already resolved above, and separator marks add nothing here.
                case DocumentFormat.OpenXml.Wordprocessing.RunProperties:
                case DocumentFormat.OpenXml.Wordprocessing.SeparatorMark:
                case DocumentFormat.OpenXml.Wordprocessing.ContinuationSeparatorMark:
                    break;
                case DocumentFormat.OpenXml.AlternateContent alternateContent:
                {
                    string alternateSource = $"{sourcePath}/AlternateContent[{inlineIndex++}]";
                    // Hidden field-result formatting suppresses the alternate content, but the
                    // source-path index has already been consumed.
                    if (RunPropertyResolver.ResultProperties(fields, effective).Vanish)
                    {
                        break;
                    }

                    InlineDrawingParser.TryAppendAlternateContentChild(alternateContent, alternateSource, ctx, results);
                    break;
                }
                default:
                    // Known no-op markers are skipped without a diagnostic and without using an
                    // index.
                    if (OoxmlMarkup.IsNoOpMarker(child))
                    {
                        break;
                    }

                    string unsupportedRunSource = $"{sourcePath}/{child.LocalName}[{inlineIndex++}]";
                    // Any other element is dropped silently when it is hidden, when the field
                    // reader suppresses result content, or when the drawing parser accepts it; a
                    // warning is recorded only in the remaining case.
                    if (RunPropertyResolver.ResultProperties(fields, effective).Vanish || !fields.ShouldEmitResultContent() || InlineDrawingParser.TryAppendDrawingChild(child, unsupportedRunSource, ctx, results))
                    {
                        break;
                    }

                    ctx.Diagnostics.Add(new Diagnostic("inline-content-unsupported", DiagnosticSeverity.Warning, "Unsupported run content '" + child.LocalName + "' was dropped.", unsupportedRunSource));
                    break;
            }
        }

        // Drawing-like inlines created without their own style inherit the run's final formatting,
        // including any revision recoloring.
        for (int inlineIndex2 = 0; inlineIndex2 < results.Count; inlineIndex2++)
        {
            Inline inline = results[inlineIndex2];
            results[inlineIndex2] = inline switch
            {
                ImageRunModel image when image.Style is null => image with { Style = effective },
                InlineTextBoxModel textBox when textBox.Style is null => textBox with { Style = effective },
                InlineShapeModel shape when shape.Style is null => shape with { Style = effective },
                HorizontalRuleModel rule when rule.Style is null => rule with { Style = effective },
                _ => inline
            };
        }

        // A revision context takes precedence. Otherwise, a tracked formatting change yields a
        // marker flagged as formatting-only, carrying its author and leniently parsed date.
        // Otherwise there is no marker.
        RevisionMarker? marker = revision is RevisionContext rev
            ? RevisionDecorator.MarkerFor(rev)
            : trackedFormatChange is null ? null : new RevisionMarker(false, false, trackedFormatChange.Author?.Value, OoxmlToken.LenientDate(trackedFormatChange.Date)) { FormattingChange = true };
        if (marker is not null)
        {
            // The marker replaces any revision already set on each inline, including inlines
            // appended by the field or drawing readers.
            for (int i = 0; i < results.Count; i++)
            {
                results[i] = results[i] with { Revision = marker };
            }
        }

        return results;
    }
}
