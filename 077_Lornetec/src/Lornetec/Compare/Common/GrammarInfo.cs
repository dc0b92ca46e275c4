/*
 * Builds one combined string from the filtered preceding text, the text and the filtered following
 * text, and records where the text starts in it, so boundary tests can inspect the characters on
 * both sides. Grammar-agnostic characters are removed from the neighbours only, never from the
 * text itself. Each chunk getter is cached, and several build on others: sentence chunks are cut
 * after the word chunks, paragraph chunks after the word and sentence chunks, and Middle is
 * whatever is left between all six. BreaksAtIndex decides sentence breaks, and
 * ContinuesAcrossBoundary decides whether a word runs over an edge.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Compare.Common;

/// <summary>
/// Splits a text, seen between its preceding and following text, into the word, sentence and paragraph
/// chunks at its start and end that continue from or into the surrounding text, and the rest in the middle.
/// Each part is computed once on first access.
/// </summary>
#region File: GrammarInfo.cs
[SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
internal class GrammarInfo
{
	private readonly string _text;
	private readonly int _textStartInCombined;
	private readonly string _combined;
	private readonly char[] _wordOrParagraphDelimiters;
	private readonly char[] _paragraphDelimiters;

	private string? _firstWordChunk;
	private string? _firstSentenceChunk;
	private string? _firstParagraphChunk;
	private string? _lastWordChunk;
	private string? _lastSentenceChunk;
	private string? _lastParagraphChunk;
	private string? _middle;

	public GrammarInfo(string? prev, string? text, string? next, ExtendedCharacterOptions? characterOptions = null)
	{
		var grammarAgnosticCharacters = characterOptions?.CharacterOptions?.GrammarAgnosticCharacters ?? CharSet.Empty;
		_paragraphDelimiters = characterOptions?.CharacterOptions?.ParagraphDelimiters ?? ['\n'];

		prev = prev
			?.Where(c => !grammarAgnosticCharacters.Contains(c))
			.StringConcat();

		next = next
			?.Where(c => !grammarAgnosticCharacters.Contains(c))
			.StringConcat();

		// Dropping a following text that opens a new paragraph puts the text's end at the end of
		// the combined string, so all three trailing chunks become empty.
		next = next?.Length > 0 && next[0].IsAnyOf(_paragraphDelimiters) ? null : next;

		_text = text!;
		// Zero means there is no preceding context, and every leading-chunk finder then returns
		// empty.
		_textStartInCombined = prev?.Length ?? 0;
		_combined = prev + text + next;

		// Without options, the fallback uses paragraph delimiters and the defaults but no
		// additional word boundaries.
		_wordOrParagraphDelimiters = characterOptions?.WordOrParagraphDelimiters
		                             ?? _paragraphDelimiters
			                             .Concat(ExtendedCharacterOptions.DefaultWordDelimiters)
			                             .ToArray();
	}

	public string FirstWordChunk => _firstWordChunk ??= FindFirstWordChunk();

	private string FindFirstWordChunk()
	{
		if (_textStartInCombined == 0)
			return string.Empty;

		// Only a word that continues across the boundary yields a chunk.
		if (!ContinuesAcrossBoundary(_combined[_textStartInCombined - 1], _combined[_textStartInCombined]))
			return string.Empty;

		// For prev "foo", text "bar baz", the combined string is "foobar baz", the first space is
		// at 6, and 6 - 3 = 3 gives the chunk "bar". If no delimiter exists, the result is
		// negative, Take yields nothing, and the chunk is empty.
		var wordChunkStart = _combined.IndexOfAny(_wordOrParagraphDelimiters, _textStartInCombined) - _textStartInCombined;
		if (!_text.Take(wordChunkStart).Any(char.IsLetterOrDigit))
			return string.Empty;

		// A delimiter found only inside the following text lies past the text's end, so the whole
		// text is the candidate; TakeWhile still cuts it at a sentence break such as a '.' before
		// an opening parenthesis.
		return (0 < wordChunkStart && wordChunkStart < _text.Length ? _text[..wordChunkStart] : _text)
			.TakeWhile((_, i) => !BreaksAtIndex(_combined, _textStartInCombined + i))
			.StringConcat();
	}

	public string FirstSentenceChunk => _firstSentenceChunk ??= FindFirstSentenceChunk();

	private string FindFirstSentenceChunk()
	{
		if (_textStartInCombined == 0)
			return string.Empty;

		// Don't report a sentence that the provided text begins in the middle of.
		if (_textStartInCombined > 0 && BreaksAtIndex(_combined, _textStartInCombined - 1))
			return string.Empty;

		// For prev "He said", text " hello. Bye", the first break is the space at i = 7, so the
		// chunk is " hello.".
		for (var i = 0; i < _text.Length; i++)
		{
			if (BreaksAtIndex(_combined, _textStartInCombined + i))
			{
				var firstWordChunkStart = FirstWordChunk.Length;
				// Math.Max keeps the slice from reversing when a break falls inside the leading
				// word chunk, which yields an empty chunk instead.
				i = Math.Max(i, firstWordChunkStart);
				return _text[firstWordChunkStart..i];
			}
		}

		// With no break, the text lies wholly inside the sentence that began before it, so
		// everything between the two word chunks belongs here.
		return _text[FirstWordChunk.Length..^LastWordChunk.Length];
	}

	public string FirstParagraphChunk => _firstParagraphChunk ??= FindFirstParagraphChunk();

	private string FindFirstParagraphChunk()
	{
		if (_textStartInCombined == 0)
			return string.Empty;

		if (_combined[_textStartInCombined - 1].IsAnyOf(_paragraphDelimiters))
			return string.Empty;

		// The chunk ends just before the first paragraph delimiter and starts after the word and
		// sentence chunks; it is empty if those already reach the delimiter.
		var paragraphEnd = _text.IndexOfAny(_paragraphDelimiters);
		if (paragraphEnd == -1)
			return string.Empty;

		var firstPartLength = FirstWordChunk.Length + FirstSentenceChunk.Length;
		return paragraphEnd > firstPartLength ? _text[firstPartLength..paragraphEnd] : string.Empty;
	}

	public string LastWordChunk => _lastWordChunk ??= FindLastWordChunk();

	private string FindLastWordChunk()
	{
		var textEndInCombined = _textStartInCombined + _text.Length;
		if (textEndInCombined == _combined.Length)
			return string.Empty;

		// Only a word that continues across the boundary yields a chunk.
		if (!ContinuesAcrossBoundary(_combined[textEndInCombined - 1], _combined[textEndInCombined]))
			return string.Empty;

		var wordChunkEnd = _combined.LastIndexOfAny(_wordOrParagraphDelimiters, textEndInCombined - 1) - _textStartInCombined;
		var firstWordChunkLength = FirstWordChunk.Length;
		// A text lying entirely inside one word is claimed by the leading word chunk, so it is not
		// reported again as trailing.
		if (firstWordChunkLength > 0 && wordChunkEnd < firstWordChunkLength)
			return string.Empty;

		// Below -1, the last delimiter sits inside the preceding text.
		if (wordChunkEnd < -1 || wordChunkEnd >= _text.Length - 1)
			return string.Empty;

		if (!_text.Skip(wordChunkEnd + 1).Any(char.IsLetterOrDigit))
			return string.Empty;

		// For text "Go baz" and next "ooka", the space is at 2, and with no break in "baz" the
		// chunk is "baz"; a break in that span shortens the chunk to what follows it.
		for (var i = _text.Length - 1; i >= Math.Max(wordChunkEnd + 1, 1); i--)
		{
			if (BreaksAtIndex(_combined, _textStartInCombined + i))
				return _text[(i + 1)..];
		}

		return _text[(wordChunkEnd + 1)..];
	}

	public string LastSentenceChunk => _lastSentenceChunk ??= FindLastSentenceChunk();

	private string FindLastSentenceChunk()
	{
		var textEndInCombined = _textStartInCombined + _text.Length;

		Assert.That(_combined.Length >= textEndInCombined, "_combined.Length >= endIndex");
		// The chunk is empty when nothing follows the text, or when the next character already
		// starts a break, because then the sentence ends exactly at the text's end.
		if (_combined.Length == textEndInCombined || BreaksAtIndex(_combined, textEndInCombined))
			return string.Empty;

		for (var i = _text.Length - 1; i >= 0; i--)
		{
			if (BreaksAtIndex(_combined, _textStartInCombined + i))
			{
				// The last break lies after all leading chunks.
				Assert.That(i >= FirstWordChunk.Length + FirstSentenceChunk.Length + FirstParagraphChunk.Length);

				// The slice starts at the break character itself, for example the space after a
				// full stop.
				var rest = _text[i..^LastWordChunk.Length];
				return rest.Any(char.IsLetterOrDigit) ? rest : string.Empty;
			}
		}

		// With preceding context and no break, FirstSentenceChunk already holds this span, so
		// returning it here would count it twice; at the start of the input, the whole text is the
		// last sentence.
		if (_textStartInCombined != 0)
			return string.Empty;

		return _text[..^LastWordChunk.Length];
	}

	public string LastParagraphChunk => _lastParagraphChunk ??= FindLastParagraphChunk();

	private string FindLastParagraphChunk()
	{
		var textEndInCombined = _textStartInCombined + _text.Length;
		if (textEndInCombined == _combined.Length)
			return string.Empty;

		var paragraphStart = _text.LastIndexOfAny(_paragraphDelimiters);
		var lastTwoPartsLength = LastSentenceChunk.Length + LastWordChunk.Length;
		// Without a delimiter, only text at the very start of the input can hold a paragraph tail,
		// namely what lies before the trailing sentence and word chunks.
		if (paragraphStart == -1)
			return _textStartInCombined != 0 ? string.Empty : _text[..^lastTwoPartsLength];

		Assert.That(paragraphStart >= FirstWordChunk.Length + FirstSentenceChunk.Length + FirstParagraphChunk.Length - 1,
			"i >= FirstWordChunk.Length + FirstSentenceChunk.Length + FirstParagraphChunk.Length - 1");
		return _text[(paragraphStart + 1)..^lastTwoPartsLength];
	}

	public string Middle => _middle ??= FindMiddle();

	private string FindMiddle()
	{
		var i = FirstWordChunk.Length + FirstSentenceChunk.Length + FirstParagraphChunk.Length;
		var j = LastWordChunk.Length + LastSentenceChunk.Length + LastParagraphChunk.Length;

		// The leading and trailing chunks must not overlap, or the range would be invalid.
		Assert.That(_text.Length >= i + j);
		return _text[i..^j];
	}

	private bool ContinuesAcrossBoundary(char characterBeforeBoundary, char characterAfterBoundary)
	{
		// Both characters are checked against the delimiters because additional word boundaries
		// may be letters or digits.
		return char.IsLetterOrDigit(characterBeforeBoundary)
		       && char.IsLetterOrDigit(characterAfterBoundary)
		       && !_wordOrParagraphDelimiters.Contains(characterBeforeBoundary)
		       && !_wordOrParagraphDelimiters.Contains(characterAfterBoundary);
	}

	private bool BreaksAtIndex(string text, int index)
	{
		Assert.That(0 <= index && index < text.Length);
		// A break at an index means a new sentence starts there; any position right after a
		// paragraph delimiter qualifies.
		if (index > 0 && text[index - 1].IsAnyOf(_paragraphDelimiters))
			return true;

		if (!char.IsWhiteSpace(text[index]))
			return index + 1 < text.Length && text[index] == '.' && text[index + 1].IsAnyOf(CharCode.OpenParenthesis);

		// Tabs and the very beginning always break.
		if (text[index] == '\t' || index == 0)
			return true;

		if (text[index - 1].IsAnyOf(CharCode.SentenceTerminals))
			return true;

		if (text[index - 1].IsAnyOf(CharCode.CloseQuotation))
		{
			// Handle white space after closed quotation at end of sentence.
			return index < 2
			       || index == text.Length - 1
			       || char.IsUpper(text[index + 1])
			       && (text[index - 2] == '.' || text[index - 2].IsAnyOf(CharCode.SentenceTerminals));
		}

		if (text[index - 1] != '.')
			return false;

		if (index == text.Length - 1)
			return true;

		// A lower-case letter after ". " continues the sentence.
		if (char.IsLower(text[index + 1]))
			return false;

		// for the most common abbreviations with only three characters, handle false-sentence break
		if (index >= 3)
		{
			// In "Mr. Smith" the space is at 3, so the span starts at "Mr" and no break is made.
			var beginning = text.AsSpan(index - 3);
			foreach (var abbreviation in new[] { "Mr", "Ms", "Dr" })
			{
				if (beginning.StartsWith(abbreviation))
					return false;
			}
		}

		// for the most common abbreviations with 4+ chars, handle false-sentence break
		if (index >= 4)
		{
			// The span starts four characters back, matching "Mrs. " or "e.g. " before the space.
			var beginning = text.AsSpan(index - 4);
			foreach (var abbreviation in new[] { "Mrs", "e.g", "i.e" })
			{
				if (beginning.StartsWith(abbreviation))
					return false;
			}
		}

		// Explicitly avoid breaking at non-abbreviated name initial, such as a middle initial,
		// (testing single upper-case letter; this case won't break in the middle of title abbreviations as Dr.,
		// Mr., etc., because these have at least 2 letters)
		if (index >= 3 && char.IsUpper(text[index - 2]))
		{
			var prepreviousChar = text[index - 3];
			// Matches "A J. Smith" and "J.R. Tolkien", where the letter before '.' is preceded by
			// a space or '.'.
			if (prepreviousChar.IsAnyOf(' ', '.'))
				return false;
		}

		return true;
	}
}
#endregion
