using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using UglyToad.PdfPig;

namespace Lornetec.Bind.Pdf;

/// <summary>Lexes a page's content into its operator sequence and reads the
/// page's content streams.</summary>
internal static class PageContent
{
	/// <summary>
	/// Returns null on success. On refusal, content and ops stay empty.
	/// </summary>
	public static StepOutcome.Refused? Lex(PageEditContext context,
		out byte[] content, out IReadOnlyList<ContentOp> ops)
	{
		content = [];
		ops = [];
		try
		{
			content = context.Edits.Map.Root.Bytes.ToArray();
			ops = ContentLexer.Parse(content);
			return null;
		}
		catch (RefusedException e)
		{
			// A refusal surfaced while reading the content keeps its own reason.
			return new StepOutcome.Refused(e.Reason, e.Detail);
		}
		catch (ContentSyntaxException e)
		{
			return new StepOutcome.Refused("contentSyntax", e.Message);
		}
	}

	/// <summary>Concatenation of a page's content streams, separated by a
	/// newline.</summary>
	public static byte[] Read(QPdfPage page)
	{
		// Items in the array that are not streams are skipped. A page without usable contents
		// reads as empty.
		List<QPdfStream> streams = page.Contents switch
		{
			QPdfStream s => [s],
			QPdfArray a => a.Items.OfType<QPdfStream>().ToList(),
			_ => [],
		};
		using var ms = new MemoryStream();
		for (int i = 0; i < streams.Count; i++)
		{
			if (i > 0)
			{
				// The separator stops the last token of one stream from running into the first
				// token of the next.
				ms.WriteByte((byte)'\n');
			}
			ms.Write(streams[i].GetData());
		}
		return ms.ToArray();
	}

	/// <summary>Spliced operand: fixed-point notation with at most four
	/// decimals.</summary>
	public static string Num(double v) =>
		Math.Round(v, 4).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
}
