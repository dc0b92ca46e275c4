using pdftron.PDF;

namespace Lornetec.PDF.Tuner.Steps;

/// <summary>
/// Flattens highlight annotations into the page content, so the highlighting reaches the Word
/// output instead of being dropped with the annotations.
/// </summary>
public class ConvertHighlightAnnots : ITuningStep
{
    public void Preprocess(PDFDoc pdf)
    {
        foreach (Page page in Enumerable.Range(1, pdf.GetPageCount()).Select(pdf.GetPage))
        {
            // Backwards, since flattening removes the annotation from the page's list.
            for (int i = page.GetNumAnnots() - 1; i >= 0; i--)
            {
                Annot annot = page.GetAnnot(i);
                if (annot.GetType() == Annot.Type.e_Highlight)
                    annot.Flatten(page);
            }
        }
    }
}
