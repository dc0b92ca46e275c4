/*
 * Tuning step that runs line-number removal and discards the returned candidates.
 */
using pdftron.PDF;

namespace Lornetec.PDF.Tuner.Steps;

public class StripLineNumberingStep : ITuningStep
{
    public void Preprocess(PDFDoc pdf)
    {
        LineNumberRemover.RemoveLineNumbers(pdf);
    }
}
