/*
 * Resets every page's rotation to zero, leaving pages that are already unrotated untouched.
 */
using pdftron;
using pdftron.PDF;

namespace Lornetec.PDF.Tuner.Steps;

internal sealed class OrientPagesStep : ITuningStep
{
    public void Preprocess(PDFDoc pdf)
    {
        foreach (Page p in Enumerable.Range(1, pdf.GetPageCount()).Select(pdf.GetPage))
        {
            if (p.GetRotation() != Page.Rotate.e_0)
                p.SetRotation(Page.Rotate.e_0);
        }
    }
}
