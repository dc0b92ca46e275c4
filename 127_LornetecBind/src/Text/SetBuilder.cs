using Lornetec.Bind.Text.Unicode;

namespace Lornetec.Bind.Text;

// Collects the members of one translated character class and renders it as a .NET pattern.
// The set spans the whole Unicode range when the pattern is read by code point, else the BMP.
internal sealed class SetBuilder
{
	private readonly CodePointSet m_Set;

	private SetBuilder(bool full) => m_Set = CodePointSet.Create(full);

	public static SetBuilder Create(bool full) => new(full);

	public SetBuilder AppendLiteral(int codePoint)
	{
		m_Set.Add(codePoint);
		return this;
	}

	public SetBuilder AppendRange(int first, int last)
	{
		m_Set.AddRange(first, last);
		return this;
	}

	public SetBuilder AppendWhere(Func<int, bool> predicate)
	{
		m_Set.AddWhere(predicate);
		return this;
	}

	public SetBuilder Negate()
	{
		m_Set.Invert();
		return this;
	}

	// Adds the case variants of every member.
	public SetBuilder Expand()
	{
		m_Set.AddEquivalents();
		return this;
	}

	public string ToClass() => m_Set.ToPattern();
}
