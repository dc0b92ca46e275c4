/*
 * Exception type that carries only a message, which it passes to Exception.
 */
namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Metrics;

public class CasesNotExhaustiveException : Exception
{
	public CasesNotExhaustiveException(string message) : base(message)
	{
	}
}
