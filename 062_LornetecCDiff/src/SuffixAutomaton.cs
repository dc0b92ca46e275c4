using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Lornetec.Collections;
using Lornetec.CDiff.LocalCleanup;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.CDiff;

/// <summary>
/// Wraps the native "string_diff" library. Every buffer returned by basic_string_diff or find_moves
/// is native memory, and it must be passed to release_changes exactly once on every exit path,
/// including the throwing ones.
/// </summary>
public static class SuffixAutomaton
{
	[DllImport("string_diff", CallingConvention = CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
		EntryPoint = "basic_string_diff")]
	private static extern unsafe IntPtr basic_string_diff(char* leftStr, int leftStrLength, char* rightStr, int rightStrLength,
		out int outStrLength);

	[DllImport("string_diff", CallingConvention = CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
		EntryPoint = "find_moves")]
	private static extern unsafe IntPtr find_moves(char* leftStr, int leftStrLength, char* rightStr, int rightStrLength,
		int lowerStringLengthBound, Change[] matches, int matchesLength, out int outStrLength);

	[DllImport("string_diff", CallingConvention = CallingConvention.Cdecl, EntryPoint = "release_changes")]
	private static extern void release_changes(IntPtr pChange);

	/// <summary>
	/// Performs a simple diff algorithm and returns the raw result back. The diff comes directly from the suffix automaton
	/// without any additional cleanup.
	/// </summary>
	/// <param name="leftText"> The reference text</param>
	/// <param name="rightText"> The comparison complement to leftText </param>
	/// <returns> An IEnumerable of Operations that make one text the same as the other </returns>
	/// <exception cref="CDiffException"> If the diff fails for some reason</exception>
	public static unsafe IEnumerable<Operation> BasicDiffRaw(string? leftText, string? rightText)
	{
		fixed(char* left = leftText, right = rightText)
		{
			var start = basic_string_diff(left, leftText.Length, right, rightText.Length, out var length);
			// A negative length is the native failure signal. The buffer is released before
			// throwing so it is not leaked.
			if(length < 0)
			{
				release_changes(start);
				throw new CDiffException("diff failed!");
			}
			var l = new List<Operation>(length);

			var looper = start;

			for(var i = 0; i < length; i++)
			{
				// The native result is a contiguous array of Change structs, so each record is
				// read at the current pointer and the pointer then advances by the marshalled size
				// of Change.
				var change = Marshal.PtrToStructure<Change>(looper);
				looper += Marshal.SizeOf<Change>();

				switch(change.Type)
				{
					case ChangeType.Match:
						// Match and Delete take their text from leftText at LeftPos. Insert takes
						// its text from rightText at RightPos.
						l.Add(new Equal(leftText.Substring(change.LeftPos, change.Length)));
						break;
					case ChangeType.Insert:
						l.Add(new DelIns(null, rightText.Substring(change.RightPos, change.Length)));
						break;
					case ChangeType.Delete:
						l.Add(new DelIns(leftText.Substring(change.LeftPos, change.Length), null));
						break;
					default:
						release_changes(start);
						throw new CDiffException("Unknown Match type for Basic Diff");
				}
			}
			release_changes(start);
			return l;
		}

	}

	private static unsafe EditScript BasicDiff2(string? leftText, string? rightText)
	{
		fixed(char* left = leftText, right = rightText)
		{
			var start = basic_string_diff(left, leftText.Length, right, rightText.Length, out var length);
			if(length < 0)
			{
				release_changes(start);
				throw new CDiffException("diff failed!");
			}
			var l = new EditScript();

			var looper = start;

			for(var i = 0; i < length; i++)
			{
				var change = Marshal.PtrToStructure<Change>(looper);
				looper += Marshal.SizeOf<Change>();

				switch(change.Type)
				{
					case ChangeType.Match:
						l.AppendEqual(leftText.Substring(change.LeftPos, change.Length));
						break;
					case ChangeType.Insert:
						l.AppendDelIns(null, rightText.Substring(change.RightPos, change.Length));
						break;
					case ChangeType.Delete:
						l.AppendDelIns(leftText.Substring(change.LeftPos, change.Length), null);
						break;
					default:
						release_changes(start);
						throw new CDiffException("Unknown Match type for Basic Diff");
				}
			}
			release_changes(start);
			return l;
		}

	}

	/// <summary>
	/// Counts matched characters only. If the native diff reports matches of 2 and 3 characters,
	/// the result is 5. Empty spans yield whatever the native diff reports for zero lengths.
	/// </summary>
	public static unsafe int RawMatchLength(ReadOnlySpan<char> left, ReadOnlySpan<char> right)
	{
		// The spans are pinned for the whole native call because the library reads them through
		// raw pointers.
		fixed(char* pLeft = &left.GetPinnableReference(), pRight = &right.GetPinnableReference())
		{
			var start =
				basic_string_diff(pLeft, left.Length, pRight, right.Length, out var length);
			if(length < 0)
			{
				release_changes(start);
				throw new CDiffException("diff failed!");
			}

			var count = 0;
			var looper = start;

			for(var i = 0; i < length; i++)
			{
				var change = Marshal.PtrToStructure<Change>(looper);
				looper += Marshal.SizeOf<Change>();

				if(change.Type == ChangeType.Match) count += change.Length;
			}

			release_changes(start);

			return count;
		}
	}

	/// <summary>
	/// Generates an EditScript representing a diff operation on the two given texts, where our cleanup operations ensure
	/// no spurious matches or other textual weirdness.
	/// </summary>
	/// <param name="leftText"> The reference text</param>
	/// <param name="rightText"> The comparison complement to leftText </param>
	/// <returns>An EditScript which includes all Operations required to make rightText == leftText.</returns>
	public static EditScript BasicDiff(string? leftText, string? rightText)
	{
		// Both texts are compressed before diffing. The resulting script uses compressed positions
		// until Decompress maps it back, so cleanup must run only after decompression.
		var (leftCompressed, leftTocs) = TocCleaner.Compress(leftText);
		var (rightCompressed, rightTocs) = TocCleaner.Compress(rightText);

		var es = BasicDiff2(leftCompressed, rightCompressed);

		// Decompression comes first so that the later cleanups and the validation work against the
		// original leftText and rightText.
		es = TocCleaner.Decompress(es, leftTocs, rightTocs);

		//clean up whitespace before local cleanup because local cleanup might not recognise the words otherwise
		LocalCleanup.WhitespaceCleaner.WhitespaceCleanup(es);

		// Alignment runs after the whitespace cleanup and before word invalidation, so that words
		// are whole when they are invalidated.
		LocalCleanup.DelInsShifter.ImproveAlignment(
			es,
			Lornetec.CDiff.LocalCleanup.DelInsShifter.AlignmentStrategy.PureOnly);

		var invalidator = new WordInvalidator(false, null);
		invalidator.InvalidateWords(es);

		// Spurious matches are removed last among the cleanups, after words have been invalidated.
		LocalCleanup.SpuriousMatchCleaner.RemoveSpuriousMatches(es);

		// Checks that the cleaned script still turns leftText into rightText.
		Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(() => Validator.IsValidEditScript(es, leftText, rightText),
			"Our assertion failed");

		return es;
	}

	/// <summary>
	/// Generates an EditScript representing a diff operation on leftText and rightText, with added EditScript
	/// statistics generation. Note that this function will generate word statistics using a naive algorithm, so for massively
	/// large documents this may be quite slow.
	/// </summary>
	/// <param name="leftText"> The reference text</param>
	/// <param name="rightText"> The comparison complement to leftText </param>
	/// <returns>An EditScriptStats object containing statistics about the given EditScript</returns>
	public static EditScriptStats GetDiffStats(string leftText, string rightText)
	{
		var editScript = BasicDiff(leftText, rightText);
		return new EditScriptStats(editScript);
	}

	/// <summary>
	/// An extended version of BasicDiff which corrects some of the undesirable artefacts from the basic Suffix Automaton
	/// diff algorithm that are unhelpful. 
	/// </summary>
	/// <param name="leftText"> The "reference" string</param>
	/// <param name="rightText"> The string we want to diff</param>
	/// <param name="sentinels"> Text we can use to make the diff sane</param>
	/// <param name="additionalWordBoundaries"> Additional text to clean up diffs</param>
	/// <param name="cleanupStrategy"> Determines how we treat difflib equal matches to reduce
	/// 		fragmentation</param>
	/// <param name="blockMarkers"> Sentinel characters used to mark moved blocks for further alignment </param>
	/// <returns>An EditScript which includes all Operations required to make rightText == leftText.</returns>
	public static EditScript BasicDiffExtended(
		string leftText,
		string rightText,
		char[] sentinels,
		char[] additionalWordBoundaries = null,
		LocalCleanupStrategy cleanupStrategy = LocalCleanupStrategy.CharacterLevel,
		BlockMarkers? blockMarkers = null)
	{
		var l = BasicDiff2(leftText, rightText);

		// shift diffs where the difflib has changed alignment to put Dels before Inserts, and put diffs
		// on words instead of partial words
		LocalCleanup.DelInsShifter.ImproveAlignment(l, LocalCleanup.DelInsShifter.AlignmentStrategy.PureOnly, blockMarkers);

		var invalidator = new WordInvalidator(
			cleanupStrategy == LocalCleanupStrategy.InvalidateWords,
			additionalWordBoundaries);

		// The ideographic strategy skips word invalidation entirely. InvalidateWords only changes
		// invalidation behaviour.
		if(cleanupStrategy != LocalCleanupStrategy.IdeographicLanguage)
		{
			invalidator.InvalidateWords(l);
		}

		LocalCleanup.SpuriousMatchCleaner.RemoveSpuriousMatches(l, Max20Map, sentinels);

		// do a second round of improving alignment to see if merging consecutive pure Dels or Inserts
		// caused any new words to appear
		LocalCleanup.DelInsShifter.ImproveAlignment(
			l,
			LocalCleanup.DelInsShifter.AlignmentStrategy.AllDelIns,
			blockMarkers);

		// do the whitespace cleanup
		LocalCleanup.WhitespaceCleaner.WhitespaceCleanup(l);

		// Sorting Dels before Inserts comes after all the merging steps, since those steps can
		// create new adjacent Del/Ins runs.
		LocalCleanup.DelInsSorter.SortDelsBeforeIns(l);

		Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(() => Validator.IsValidEditScript(l, leftText, rightText),
			"Our assertion failed");

		return l;
	}

	/// <summary>
	/// Maps a match length x onto a value that grows with x but stays below 20, using integer
	/// division: x = 5 gives 100 / 25 = 4, x = 20 gives 400 / 40 = 10, x = 180 gives 3600 / 200 =
	/// 18. The result is handed to the spurious match cleaner.
	/// </summary>
	internal static int Max20Map(int x) => 20 * x / (20 + x);

	/// <summary>
	/// This function performs a basic diff operation on the given strings and returns an edit script. The sentinels, however,
	/// will be used to produce a saner diff than without them. It does NOT cleanup whitespace. 
	/// </summary>
	/// <param name="leftText"> The reference text</param>
	/// <param name="rightText"> The comparison complement to leftText </param>
	/// <param name="sentinels"> A set of user - generated sentinels to be used when eliminating
	/// spurious matches. </param>
	/// <returns> Returns an edit script that does basic diffing, while ensuring the matches do not get too small. </returns>
	public static EditScript BasicDiffMinimalCleanup(string leftText, string rightText, char[] sentinels)
	{
		var l = BasicDiff2(leftText, rightText);
		LocalCleanup.SpuriousMatchCleaner.RemoveSpuriousMatches(l, Max20MinimalMap, sentinels);
		return l;
	}

	/// <summary>
	/// Returns the moves found by the native library. The moves array holds long matches from an
	/// earlier diff, with their positions as keyed in the edit script.
	/// </summary>
	private static unsafe IEnumerable<(Change cut, Change paste)> FindMoves(string leftText, string rightText,
		int movesThreshold, Change[] moves)
	{
		fixed(char* left = leftText, right = rightText)
		{
			var start = find_moves(left, leftText.Length, right, rightText.Length, movesThreshold, moves, moves.Length,
				out var length);
			// The native result is read as cut/paste pairs, so only a positive, even count is
			// read. Any other count releases the native buffer and yields no moves.
			if(length <= 0 || length % 2 != 0)
			{
				release_changes(start);
				return Array.Empty<(Change Cut, Change Paste)>();
			}

			var l = new List<(Change Cut, Change Paste)>(length);

			var looper = start;

			// Each pair takes two consecutive Change records, a Cut followed by a Paste, so the
			// loop runs length / 2 times and advances the pointer twice per pass.
			for(var i = 0; i < length / 2; i++)
			{
				var cut = Marshal.PtrToStructure<Change>(looper);
				looper += Marshal.SizeOf<Change>();

				if(cut.Type != ChangeType.Cut)
				{
					release_changes(start);
					Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(false, "expected a cut");
				}

				var paste = Marshal.PtrToStructure<Change>(looper);
				looper += Marshal.SizeOf<Change>();

				if(paste.Type != ChangeType.Paste)
				{
					release_changes(start);
					Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(false, "expected a paste");
				}

				l.Add((cut, paste));
			}

			release_changes(start);
			return l;
		}
	}

	/// <summary>
	/// This function performs the diff algorithm while finding moved text and outputting it in a way such that it can
	/// be detected and parsed easier in the front end. 
	/// </summary>
	/// <param name="leftText"> The reference text </param>
	/// <param name="rightText"> The comparison complement to leftText </param>
	/// <param name="movesThreshold"> The smallest number of chars that can be considered a "move"</param>
	/// <returns>An EditScript which includes all Operations required to make rightText == leftText </returns>
	public static EditScript DiffWithAdvancedMoves(string leftText, string rightText, int movesThreshold)
	{
		var (leftCompressed, leftTocs) = TocCleaner.Compress(leftText);
		var (rightCompressed, rightTocs) = TocCleaner.Compress(rightText);

		var editScript = BasicDiff2(leftCompressed, rightCompressed);

		// Decompression happens before the anchors are taken, so that the anchors, the move search
		// over the original texts and MoveAligner all use positions in the original texts.
		editScript = TocCleaner.Decompress(editScript, leftTocs, rightTocs);

		// Only equal runs of at least 20 characters are offered to the native move finder as
		// anchors.
		var moves = editScript.Where(c => c.Value is Equal && c.Value.Eq.Length >= 20).Select(c =>
			new Change(ChangeType.Match, c.Key.Left, c.Key.Right, c.Value.Eq.Length)).ToArray();

		var cuttedPairs = FindMoves(leftText, rightText, movesThreshold, moves).ToList();

		// remove matches that conflict with matched moves or delete them accordingly
		cuttedPairs = LocalCleanup.MoveAligner
			.AlignOrInvalidateMoves(leftText, rightText, editScript, cuttedPairs, movesThreshold).ToList();

		// Moves are inserted before the whitespace and alignment cleanups so that those cleanups
		// also see the moved blocks.
		LocalCleanup.MoveInserter.InsertMoves(editScript, cuttedPairs, leftText, rightText);

		LocalCleanup.WhitespaceCleaner.WhitespaceCleanup(editScript);

		LocalCleanup.DelInsShifter.ImproveAlignment(
			editScript,
			LocalCleanup.DelInsShifter.AlignmentStrategy.PureOnly);

		var invalidator = new WordInvalidator(false, null);
		invalidator.InvalidateWords(editScript);

		// A second whitespace pass follows word invalidation, which can leave new whitespace
		// fragments.
		LocalCleanup.WhitespaceCleaner.WhitespaceCleanup(editScript);

		LocalCleanup.SpuriousMatchCleaner.RemoveSpuriousMatches(editScript);

		LocalCleanup.DelInsSorter.SortDelsBeforeIns(editScript);

		Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(
			() => Validator.IsValidEditScript(editScript, leftText, rightText), "Our assertion failed");

		return editScript;
	}

	/// <summary>
	/// This function performs the diff algorithm while finding moved text and outputting it in a way such that it can be
	/// detected and parsed by the front end, while using the additional sentinels to clean the overall diff afterwards. 
	/// </summary>
	/// <param name="leftText"> The reference text</param>
	/// <param name="rightText"> The comparison complement to leftText </param>
	/// <param name="sentinels"> A set of user - generated sentinels to be used when eliminating
	/// spurious matches. </param>
	/// <param name="additionalWordBoundaries"> Additional text to clean up diffs</param>
	/// <param name="cleanupStrategy"> Determines how we treat difflib equal matches to reduce
	/// 		fragmentation</param>
	/// <param name="movesThreshold"> The minimum size a move has to be considered as one</param>
	/// <param name="blockMarkers"> Sentinel characters used to mark moved blocks for further alignment </param>
	/// <returns> An EditScript which includes all Operations required to make rightText == leftText, and handles moved
	/// text accordingly</returns>
	public static EditScript DiffWithAdvancedMovesExtended(
		string leftText,
		string rightText,
		char[] sentinels,
		char[] additionalWordBoundaries,
		LocalCleanupStrategy cleanupStrategy = LocalCleanupStrategy.CharacterLevel,
		int movesThreshold = 20,
		BlockMarkers? blockMarkers = null)
	{
		//construct a basic diffing edit script
		var editScript = BasicDiff2(leftText, rightText);

		// Here the anchor threshold follows movesThreshold instead of the fixed 20. With the
		// default of 20 the two are the same.
		var moves = editScript.Where(c => c.Value is Equal &&
		                                  c.Value.Eq.Length >= movesThreshold).Select(c =>
			new Change(ChangeType.Match, c.Key.Left, c.Key.Right, c.Value.Eq.Length)).ToArray();

		var cuttedPairs =
			FindMoves(leftText, rightText, movesThreshold, moves).ToList();

		// Overlapping cut/paste pairs are dropped before insertion so that no text is claimed by
		// two moves.
		cuttedPairs = LocalCleanup.MoveAligner.RemoveOverlappingMoves(cuttedPairs).ToList();

		LocalCleanup.MoveInserter.InsertMoves(editScript, cuttedPairs, leftText, rightText);

		LocalCleanup.WhitespaceCleaner.WhitespaceCleanup(editScript);

		//shift diffs where the difflib has changed alignment to put Dels before Inserts, and put diffs
		//on words instead of partial words
		LocalCleanup.DelInsShifter.ImproveAlignment(
			editScript,
			LocalCleanup.DelInsShifter.AlignmentStrategy.PureOnly,
			blockMarkers);

		var invalidator = new WordInvalidator(
			cleanupStrategy == LocalCleanupStrategy.InvalidateWords,
			additionalWordBoundaries);
		invalidator.InvalidateWords(editScript);

		LocalCleanup.SpuriousMatchCleaner.RemoveSpuriousMatches(editScript, Max20MovesMap, sentinels);

		LocalCleanup.DelInsSorter.SortDelsBeforeIns(editScript);

		Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(
			() => Validator.IsValidEditScript(editScript, leftText, rightText), "Our assertion failed");

		return editScript;
	}

	/// <summary>
	/// Same curve as Max20Map, for example x = 20 gives 10. It is kept as its own member so the
	/// minimal cleanup path can pass its own mapping function.
	/// </summary>
	internal static int Max20MinimalMap(int x) => 20 * x / (20 + x);

	/// <summary>
	/// Same curve as Max20Map, for example x = 60 gives 1200 / 80 = 15. This is the mapping passed
	/// to the spurious match cleaner after moves are inserted.
	/// </summary>
	internal static int Max20MovesMap(int x) => 20 * x / (20 + x);
}

/// <summary>
/// Uses sequential layout, so fields keep their declared order in memory.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct Substitution
{
    // ReSharper disable once MemberCanBePrivate.Global
    public int Index { readonly get; set; }
    // ReSharper disable once MemberCanBePrivate.Global
    public string Replaced { readonly get; set; }

    /// <summary>
    /// Lets a Substitution be unpacked as var (index, replaced) = s.
    /// </summary>
    public void Deconstruct(out int index, out string replaced)
    {
        index = this.Index;
        replaced = this.Replaced;
    }
}
