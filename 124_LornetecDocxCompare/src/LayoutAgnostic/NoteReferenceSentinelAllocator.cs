using Lornetec.Docx.Compare.Utils;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Supplies a single sentinel for note references, allocated on first use.
/// </summary>
internal sealed class NoteReferenceSentinelAllocator
{
	private readonly SpecialCharacterManager _specialCharacters;
	private char? _sentinel;


	/// <summary>
	/// Every note reference shares this one character, so differing note numbers never show up as
	/// text changes.
	/// </summary>
	public char Sentinel => _sentinel ??= _specialCharacters.GetNextSpecialCharacter<Placeholder>();


	public NoteReferenceSentinelAllocator(SpecialCharacterManager specialCharacters)
	{
		_specialCharacters = specialCharacters;
	}


	private sealed class Placeholder;
}
