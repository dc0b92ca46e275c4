namespace Lornetec.Bind.Text;

public static partial class EntityResolver
{
	/// <summary>The role a single token plays inside a candidate name run.</summary>
	private enum TokenKind
	{
		/// <summary>
		/// Word is zero, so a default-initialized kind reads as a plain word.
		/// </summary>
		Word = 0,
		Title = 1,
		Initial = 2,
		Role = 3,
		Suffix = 4,
		Firm = 5,
		Salutation = 6,
	}
}
