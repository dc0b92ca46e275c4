namespace Lornetec.Bind.Text;

using Lornetec.Bind.Types;

/// <summary>Echoes one matched lexicon term: the matched text and its naming group.</summary>
public sealed record NameTerm(string Text, NameGroupRef Group);
