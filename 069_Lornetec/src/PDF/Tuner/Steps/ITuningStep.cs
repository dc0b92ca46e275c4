/*
 * Contract for a step that changes a loaded PDFDoc; Preprocess returns nothing, so its effects
 * land in the document itself.
 */
using pdftron.PDF;

namespace Lornetec.PDF.Tuner.Steps;

public interface ITuningStep
{
    void Preprocess(PDFDoc pdf);
}
