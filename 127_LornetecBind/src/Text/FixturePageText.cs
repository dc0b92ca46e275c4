namespace Lornetec.Bind.Text;

/// <summary>
/// Builds <see cref="PageText"/> blocks from synthetic fixture text, laying each glyph on a
/// regular grid. When a letterhead is given it comes first, separated from the text by
/// <see cref="BlockBreak"/>.
/// </summary>
public static class FixturePageText
{
	/// <summary>The break placed between a simulated letterhead and the page text.</summary>
	public const string BlockBreak = "\n\n";

	public static PageText Of(int page, string text, string? letterhead = null, float? ocrConfidence = null)
	{
		// Capacity is an upper bound, since whitespace emits no glyph.
		List<Glyph> glyphs = new(text.Length + (letterhead?.Length ?? 0));
		if (letterhead != null)
		{
			Lay(glyphs, letterhead, index: 0, top: 800f);
		}
		// Text glyphs index into the combined Text, so they skip the letterhead and break; a
		// 10-character letterhead starts the text at index 12.
		Lay(glyphs, text, index: letterhead == null ? 0 : letterhead.Length + BlockBreak.Length, top: 600f);
		return new PageText(page, new PageSize(595, 842), 0,
			ocrConfidence == null ? TextOrigin.Own : TextOrigin.Ocr,
			null, ocrConfidence,
			Text: letterhead == null ? text : letterhead + BlockBreak + text,
			Glyphs: glyphs, WordStarts: []);
	}

	/// <summary>Lays each non-whitespace character on a fixed grid with an advance of 2.5 and a
	/// row height of 14. A newline starts a new row; other whitespace advances the column
	/// without emitting a glyph.</summary>
	private static void Lay(List<Glyph> glyphs, string text, int index, float top)
	{
		int row = 0;
		int col = 0;
		for (int charIndex = 0; charIndex < text.Length; charIndex++)
		{
			// A newline takes no column, and each row sits 14 below the previous one.
			if (text[charIndex] == '\n')
			{
				row++;
				col = 0;
				continue;
			}
			if (!char.IsWhiteSpace(text[charIndex]))
			{
				glyphs.Add(new Glyph(index + charIndex, 1, Quad.FromRect(36f + col * 2.5f, top - row * 14f, 2.5f, 10f), 0, GlyphFlags.None, null));
			}
			col++;
		}
	}
}
