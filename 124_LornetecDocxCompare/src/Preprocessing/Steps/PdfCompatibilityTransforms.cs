/*
 * Adapts documents for comparison in FromPdf compatibility mode and does nothing in any other
 * mode. Before comparison it strips most complex fields and dynamic content, hard-codes numbering,
 * turns table-of-contents dot leaders into tab stops and removes no-autofit settings from text
 * boxes. After the split, it trims page breaks judged false positives and carries columns into
 * deleted sections.
 */
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

/// Transforms run before comparison (preserving the original document structure)
/// and after split (with the transformations as part of body / flow splitting)
internal class PdfCompatibilityTransforms : IProcessingStep {
  private readonly DocxCompareConfig _docxCompareConfig;

  public PdfCompatibilityTransforms(PreprocessingContext context) {
    _docxCompareConfig = context.DocxCompareConfig;
  }

  public void Preprocess(DocxDocument document) {
    if (_docxCompareConfig.DocxCompareCompatibilityMode != DocxCompareCompatibilityMode.FromPdf) {
      return;
    }

    // Fields that depend on the page or have no cached result are kept; the other complex fields
    // are removed.
    ComplexFieldTransformer.RemoveComplexFields(document,
      RemoveOptions.KeepPageDependentFields | RemoveOptions.KeepFieldsWithoutCache);
    DynamicContentCleaner.RemoveDynamicContent(document);
    // Runs after field removal, so any numbering left in fields is already gone.
    NumberingHardCoder.ReplaceNumberingStylesWithActualNumbering(document);
    TableOfContentsCompatTransform.ReplaceDotsWithTabStop(document);
    TextBoxAutofitCompat.RemoveNoAutofit(document);
  }

  public void Postprocess(DocxDocument document) {
    if (_docxCompareConfig.DocxCompareCompatibilityMode != DocxCompareCompatibilityMode.FromPdf) {
      return;
    }

    SectionBreakCleanup.TrimFalsePositivePageBreaks(document);
    SectionBreakCleanup.PropagateColsIntoDeletedSections(document);
  }
}
