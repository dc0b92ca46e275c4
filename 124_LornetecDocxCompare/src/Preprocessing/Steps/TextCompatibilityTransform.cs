/*
 * In TextOnly compatibility mode, runs a fixed sequence of helper passes that reduce the document
 * before comparison and then removes all images. The passes cover complex fields, dynamic content,
 * numbering, comments, run content, tables, fonts, sections and paragraph properties. Any other
 * mode returns without change, and Postprocess does nothing.
 */
using System.Linq;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps
{
    internal class TextCompatibilityTransform : IProcessingStep
    {
        private readonly DocxCompareConfig _config;

        public TextCompatibilityTransform(PreprocessingContext context)
        {
            _config = context.DocxCompareConfig;
        }

        public void Preprocess(DocxDocument document)
        {
            if (_config.DocxCompareCompatibilityMode != DocxCompareCompatibilityMode.TextOnly) return;

            // Field removal, dynamic-content cleanup, run simplification, table inlining and font
            // stamping touch only the main part, while numbering, comments and sections are given
            // the whole document.
            ComplexFieldTransformer.RemoveComplexFields(document.MainDocxPart, RemoveOptions.KeepFieldsWithoutCache);
            DynamicContentCleaner.RemoveDynamicContent(document.MainDocxPart.XRoot!);
            NumberingHardCoder.ReplaceNumberingStylesWithActualNumbering(document);
            CommentInliner.InlineComments(document);
            RunContentSimplifier.SimplifyRunContent(document.MainDocxPart);
            TableInliner.InlineTables(document.MainDocxPart);
            // Uses the configured text-only font, or Arial when that setting is null, empty or
            // whitespace.
            RunFontStamper.StampFont(document.MainDocxPart, TextOnlyFontFamily);
            SectionPropertiesSimplifier.SimplifySections(document);
            RemoveParagraphPropertiesUnlessSect(document);
            document.RemoveAllImages();
        }

        /// <summary>
        /// A w:pPr with no w:sectPr child is removed whole. One that has a sectPr keeps only its
        /// sectPr children and loses its other formatting.
        /// </summary>
        private static void RemoveParagraphPropertiesUnlessSect(DocxDocument document)
        {
            foreach (var pPr in document.MainDocxPart.XRoot!
                         .Descendants(XNames.W.pPr)
                         .BufferOne())
            {
                if (pPr.Element(XNames.W.sectPr) is null)
                {
                    pPr.Remove();
                    continue;
                }
                
                pPr.Elements()
                    .Where(e => e.Name != XNames.W.sectPr)
                    .Remove();
            }
        }

        public void Postprocess(DocxDocument document)
        {
        }

        private string TextOnlyFontFamily
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_config.TextOnlyFontFamily))
                {
                    return _config.TextOnlyFontFamily!;
                }

                return "Arial";
            }
        }
    }
}
