using Lornetec.Bind.Text.Composition;

namespace Lornetec.Bind.Text;

/// <summary>
/// Canonical composition (NFC) of text that is matched against, segment by segment, so that a
/// position in the composed text can be mapped back to the raw text.
/// </summary>
internal static class TextNormalizer
{
	/// <summary>The composed text; the same instance when nothing changes.</summary>
	public static string Normalize(string text) => CanonicalComposer.Compose(text);

	/// <summary>
	/// Visits each segment (a character and its combining marks) with its raw range and its
	/// composed form, or null when the segment is unchanged.
	/// </summary>
	public static void Walk(string text, Action<int, int, string?> visit) =>
		CanonicalComposer.VisitSegments(text, visit);
}
