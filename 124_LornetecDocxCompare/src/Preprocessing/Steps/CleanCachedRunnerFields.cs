/*
 * Blanks the cached results of PAGE, SECTION, SECTIONPAGES and NUMPAGES fields in header and
 * footer parts, so each such field keeps one paragraph holding a single non-breaking-space
 * placeholder. Preprocess walks the header parts when CompareHeaders is set and the footer parts
 * when CompareFooters is set, passing each non-null root to CleanCachedNumberingFields.
 * Postprocess does nothing, and the config is read once from the preprocessing context at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Docx.Common.Utilities;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;
using Lornetec.Docx.Schema;
using DR = Lornetec.Docx.Schema.DR;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal class CleanCachedRunnerFields : IProcessingStep
{
    // Names of fields that appear in headers/footers whose cached result should be cleaned.
    // These fields may have stale cached values that interfere with comparison.
    private static readonly IReadOnlyCollection<string> OldNumberingFieldNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "PAGE",
        "SECTION",
        "SECTIONPAGES",
        "NUMPAGES"
    };

    private readonly DocxCompareConfig config;

    public CleanCachedRunnerFields(PreprocessingContext context)
    {
        config = context.DocxCompareConfig;
    }

    public void Preprocess(DocxDocument document)
    {
        if (config.CompareHeaders)
        {
            foreach (var headerRoot in document.MainDocxPart.HeaderParts
                         .Select(p => p.XRoot)
                         .WhereNotNull())
            {
                CleanCachedNumberingFields(headerRoot);
            }
        }

        if (config.CompareFooters)
        {
            foreach (var footerRoot in document.MainDocxPart.FooterParts
                         .Select(p => p.XRoot)
                         .WhereNotNull())
            {
                CleanCachedNumberingFields(footerRoot);
            }
        }
    }

    public void Postprocess(DocxDocument document)
    {
    }

    private static void CleanCachedNumberingFields(XElement root)
    {
        // Nested complex fields are descendants as well, so each one is judged separately by its
        // own first token.
        foreach (var complexField in root.Descendants(DR.complexField))
        {
            var instruction = ComplexFieldTransformer.GetInstructionText(complexField);
            var firstToken = InstrTextTokenizer.Tokenize(instruction).FirstOrDefault();
            // Ensure we're checking against the instructions name token, otherwise might match nested fields
            if (firstToken is InstrTextToken.Arg nameToken
                && OldNumberingFieldNames.Contains(nameToken.Text)
                )
            {
                // A matching field must have a content element with at least one paragraph, or
                // AssertNotNull and First fail. The placeholder text is the first non-empty w:t
                // anywhere in the content, possibly in a later paragraph.
                var complexFieldContent = complexField.Element(DR.complexFieldContent).AssertNotNull();
                var placeholderParagraph = complexFieldContent.Elements(W.p).First();
                var placeholderTextRun = complexFieldContent.Descendants(W.t).FirstOrDefault(t => !t.Value.IsNullOrEmpty());
                var placeholderTextRunParent = placeholderTextRun?.Parent;

                // A parent outside the first paragraph is detached before being added there,
                // because adding an element that still has a parent adds a copy. SetValue below
                // must reach the node that is kept. The move must also happen before the other
                // content is removed.
                if (placeholderTextRunParent != null && !placeholderTextRunParent.Ancestors().Contains(placeholderParagraph))
                {
                    placeholderTextRunParent.Remove();
                    placeholderParagraph.Add(placeholderTextRunParent);
                }

                // Remove all content except the placeholder paragraph
                complexFieldContent.Elements()
                    .Where(e => e != placeholderParagraph)
                    .Remove();

                // Example: a cached result of "12" becomes a single non-breaking space, so
                // documents showing different page numbers give the same text. A field with no
                // non-empty text gets a new run holding that space.
                if (placeholderTextRun == null)
                {
                    placeholderParagraph.Add(new XElement(W.r, new XElement(W.t, '\u00A0')));
                }
                else
                {
                    // Keep only the first placeholder text, blanked, and drop any other text inside the paragraph
                    placeholderTextRun.SetValue('\u00A0');
                    placeholderParagraph.Descendants(W.t)
                        .Where(t => t != placeholderTextRun && !t.Value.IsNullOrEmpty())
                        .Remove();
                }
            }
        }
    }
}
