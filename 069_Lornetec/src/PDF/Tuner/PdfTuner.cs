/*
 * Converts a PDF file to a Word document. It activates the tuner, copies the config with an
 * optional line-number override, opens the PDF, runs preprocessing steps that change the in-memory
 * document, and then hands it to Apryse's Word conversion. Cancellation is checked before loading,
 * after preprocessing and after conversion. An exception thrown during conversion while
 * cancellation is requested is rethrown as OperationCanceledException.
 */
using System.Threading;
using Lornetec.Docx.Common;
using Lornetec.PDF.Tuner.Steps;
using pdftron.PDF;

namespace Lornetec.PDF.Tuner;

public class PdfTuner : IPdfToDocxConverter
{
	public delegate PdfTuner Factory(TunerConfig config);

	private readonly TunerConfig m_config;
	private readonly ITunerActivator m_activator;

	public PdfTuner(TunerConfig config, ITunerActivator activator)
	{
		m_config = config;
		m_activator = activator;
	}

	public void ConvertFileToDocx(string originalFilePath, string outputFilePath, bool stripLineNumbers = false, CancellationToken cancellationToken = default)
	{
		// safe to call multiple times, only runs the init once
		m_activator.Activate();

		cancellationToken.ThrowIfCancellationRequested();

		// Override line number setting from consumer if requested
		var effectiveConfig = m_config with
		{
			LineNumberTuning = stripLineNumbers ? LineNumberTuning.RemoveLineNumbers : m_config.LineNumberTuning
		};

		// The document is disposed when the method exits, including when a step or the conversion
		// throws.
		using var inputPdf = new PDFDoc(originalFilePath);

		// Steps run in the order they are yielded: orientation, then line-number stripping, then
		// highlight conversion.
		foreach (var step in GetPreProcessingSteps(effectiveConfig))
		{
			step.Preprocess(inputPdf);
		}

		// Re-check after preprocessing, which may take a while.
		cancellationToken.ThrowIfCancellationRequested();

		var wordOptions = new pdftron.PDF.Convert.WordOutputOptions();

		using (StructuredOutputReaper.ForCurrentProcess.BeginConversion(cancellationToken))
		{
			try
			{
				pdftron.PDF.Convert.ToWord(inputPdf, outputFilePath, wordOptions);
			}
			catch (Exception) when (cancellationToken.IsCancellationRequested)
			{
				// A cancelled conversion surfaces as a conversion error.
				throw new OperationCanceledException(cancellationToken);
			}
		}

		cancellationToken.ThrowIfCancellationRequested();
	}

	private static IEnumerable<ITuningStep> GetPreProcessingSteps(TunerConfig c)
	{
		if (c.OrientPages is PageOrientationTuning.RemovePageRotation)
		{
			yield return new OrientPagesStep();
		}

		if (c.LineNumberTuning is LineNumberTuning.RemoveLineNumbers)
		{
			yield return new StripLineNumberingStep();
		}

		// Highlight conversion is yielded whatever the config says.
		yield return new ConvertHighlightAnnots();
	}
}
