/*
 * Finds text that was removed in one place and inserted in another across a compared paragraph
 * sequence, and tags the atoms involved so they can be shown as moves. Detect walks the groups and
 * puts left-only and right-only atoms into two Track corpora, which are strings of diff characters
 * separated by sentinel characters. A running counter gives each atom a position within the
 * document. The corpora are diffed with move detection, and the matches are grouped into moves.
 * Moves whose halves lie too far apart for their length become plain deletion/insertion again, and
 * Build turns the remaining moves into a MoveMap of per-atom tags and insertion anchors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lornetec.Collections;
using Lornetec.Compare.Common;
using CharSet = Lornetec.Compare.Common.CharSet;
using Lornetec.Compare.Common.Moves;
using Lornetec.CDiff;
using Lornetec.Docx.Compare.Diff.SpecialHandling;
using Lornetec.Docx.Compare.Utils;

namespace Lornetec.Docx.Compare.LayoutAgnostic
{
	internal static class LayoutAgnosticMoveDetector
	{
		/// <summary>
		/// Shortest match length, given both to the diff and to the move grouping.
		/// </summary>
		private const int MinMoveLength = 20;
		/// <summary>
		/// Number of sentinels written when a series is sealed, which keeps runs from different
		/// series apart in the corpus.
		/// </summary>
		private const int SeriesGapLength = 50;

		public static MoveMap Detect(ComparedParagraphSequence sequence, SpecialCharacterManager characters, IgnoredAffixTagger? affixTagger = null)
		{
			var left = new Track(characters);
			var right = new Track(characters);
			// Counts diffable atoms across every group, so distances between the two tracks can be
			// compared in DemoteDistantMoves.
			var abs = 0;

			Kind? previous = null;
			foreach (var group in sequence.Groups)
			{
				var kind = group.Right.Count == 0 ? Kind.Left
					: group.Left.Count == 0 ? Kind.Right
					: Kind.Common;

				// When the kind changes, the side that just ended is sealed at the current
				// position, so adjacent groups of one kind form a single series.
				if (kind != previous)
				{
					if (previous == Kind.Left) left.SealSeries(abs);
					else if (previous == Kind.Right) right.SealSeries(abs);
					previous = kind;
				}

				switch (kind)
				{
					case Kind.Left:
						foreach (var unit in group.Left) AppendRemoved(left, unit, ref abs);
						break;
					case Kind.Right:
						foreach (var unit in group.Right) AppendRemoved(right, unit, ref abs);
						break;
					default:
						// Common content only advances the counter, measured on its left side.
						abs += group.Left.Sum(ContentLength);
						break;
				}
			}

			// IsEmpty is true when a track holds only sentinels, and a move needs content on both
			// sides.
			if (left.IsEmpty || right.IsEmpty) return MoveMap.Empty;

			var sentinels = new[] { left.Sentinel, right.Sentinel };
			var options = new CharacterOptions(
				sentinels,
				CharSet.Empty,
				Array.Empty<char>(),
				sentinels,
				LocalCleanupStrategy.CharacterLevel,
				null);

			var script = SuffixAutomaton.DiffWithAdvancedMovesExtended(
				left.Corpus,
				right.Corpus,
				options.Sentinels,
				options.AdditionalWordBoundaries,
				LocalCleanupStrategy.CharacterLevel,
				MinMoveLength,
				null);

			var moved = new MatchToMoveConverter(MinMoveLength, options).GroupMatchesIntoMoves(script);
			DemoteDistantMoves(moved, left, right);
			return Build(moved, left, right, affixTagger);
		}

		private static void AppendRemoved(Track track, ParagraphUnit unit, ref int abs)
		{
			// Out-of-line, table-cell and embed-bearing units stay out of the corpus but still
			// advance the counter. Sealing after them stops a match from bridging the gap they
			// leave.
			if (IsCleanMoveUnit(unit))
			{
				track.Append(unit.Atoms, ref abs);
				return;
			}

			abs += unit.Atoms.Count(atom => atom.IsDiffable);
			track.SealSeries(abs);
		}

		private static int ContentLength(ParagraphUnit unit)
		{
			return unit.Atoms.Count(atom => atom.IsDiffable);
		}

		private static bool IsCleanMoveUnit(ParagraphUnit unit)
		{
			return !unit.IsOutOfLine && unit.TableCell is null && unit.Atoms.All(atom => atom is not EmbedAtom);
		}

		/// <summary>
		/// Runs in two passes. The first pass tags deletion halves as Shared and records their
		/// start by move Id. The second pass tags insertion halves and can then Stitch, because
		/// every deletion start is already known. Unique tags written by Stitch overwrite the
		/// Shared ones.
		/// </summary>
		private static MoveMap Build(EditScript script, Track left, Track right, IgnoredAffixTagger? affixTagger)
		{
			var tags = new Dictionary<ParagraphAtom, MoveTag>(ReferenceComparer.Instance);
			var delBefore = new Dictionary<ParagraphAtom, IReadOnlyList<ParagraphAtom>>(ReferenceComparer.Instance);
			var pairedDelStarts = new Dictionary<int, int>();

			foreach (var node in script)
			{
				if (node.Value is not Move { Ins.Length: 0 } unpaired) continue;

				pairedDelStarts[unpaired.Id] = node.Key.Left;
				Mark(tags, left.Atoms, node.Key.Left, unpaired.Del.Length, unpaired.Id, true, MoveAtomRole.Shared);
			}

			foreach (var node in script)
			{
				if (node.Value is not Move { Del.Length: 0 } unpaired) continue;

				Mark(tags, right.Atoms, node.Key.Right, unpaired.Ins.Length, unpaired.Id, false, MoveAtomRole.Shared);

				if (unpaired.Edits is { } edits && pairedDelStarts.TryGetValue(unpaired.Id, out var paired))
					Stitch(tags, delBefore, left, right, unpaired.Id, edits, paired, node.Key.Right, affixTagger);
			}

			return tags.Count > 0 ? new MoveMap(tags, delBefore) : MoveMap.Empty;
		}

		/// <summary>
		/// Walks the move's inner edits on both tracks in step, from the start of each half. Equal
		/// runs and affix-shared parts are Shared, and the rest is Unique. Unique atoms wait in a
		/// pending list until a non-empty run on the other side arrives, and then they are anchored
		/// before that run's first atom. For example, DelIns(2,0) followed by Equal(3) anchors the
		/// 2 deleted atoms before the first of the 3 right atoms.
		/// </summary>
		private static void Stitch(Dictionary<ParagraphAtom, MoveTag> tags, Dictionary<ParagraphAtom, IReadOnlyList<ParagraphAtom>> delBefore, Track left, Track right, int id, EditScript edits, int leftBase, int rightBase, IgnoredAffixTagger? affix)
		{
			var pendingDel = new List<ParagraphAtom>();
			var pendingIns = new List<ParagraphAtom>();
			var leftPos = leftBase;
			var rightPos = rightBase;

			foreach (var op in edits.Values)
			{
				switch (op)
				{
					case Equal eq:
						Expand(eq.Eq.Length, eq.Eq.Length);
						break;
					case DelIns dlIns:
						foreach (var (dLen, iLen, shared) in AffixFold.SplitByAffix(affix, dlIns))
							if (shared) Expand(dLen, iLen); else Unique(dLen, iLen);
						break;
				}
			}

			void Unique(int dLen, int iLen)
			{
				var delSlice = Slice(left.Atoms, leftPos, dLen);
				var insSlice = Slice(right.Atoms, rightPos, iLen);

				Mark(tags, delSlice, id, true, MoveAtomRole.Unique);
				Mark(tags, insSlice, id, false, MoveAtomRole.Unique);

				pendingDel.AddRange(delSlice);
				Anchor(delBefore, pendingDel, insSlice);

				pendingIns.AddRange(insSlice);
				Anchor(delBefore, pendingIns, delSlice);

				leftPos += dLen;
				rightPos += iLen;
			}

			void Expand(int dLen, int iLen)
			{
				var delSlice = Slice(left.Atoms, leftPos, dLen);
				var insSlice = Slice(right.Atoms, rightPos, iLen);

				Anchor(delBefore, pendingDel, insSlice);
				Anchor(delBefore, pendingIns, delSlice);

				Mark(tags, delSlice, id, true, MoveAtomRole.Shared);
				Mark(tags, insSlice, id, false, MoveAtomRole.Shared);

				leftPos += dLen;
				rightPos += iLen;
			}
		}

		/// <summary>
		/// Does nothing while either list is empty, so pending atoms carry forward. A copy is
		/// stored because pending is cleared afterwards. Atoms still pending when the edits end get
		/// no anchor.
		/// </summary>
		private static void Anchor(Dictionary<ParagraphAtom, IReadOnlyList<ParagraphAtom>> delBefore, List<ParagraphAtom> pending, IReadOnlyList<ParagraphAtom> anchorRun)
		{
			if (pending.Count == 0 || anchorRun.Count == 0) return;

			delBefore[anchorRun[0]] = pending.ToList();
			pending.Clear();
		}

		/// <summary>
		/// Stops at the end of the track and skips null sentinel slots; a later tag for the same
		/// atom replaces an earlier one.
		/// </summary>
		private static void Mark(Dictionary<ParagraphAtom, MoveTag> tags, IReadOnlyList<ParagraphAtom> atoms, int start, int count, int id, bool left, MoveAtomRole role)
		{
			for (var i = start; i < start + count && i < atoms.Count; i++)
				if (atoms[i] is { } atom) tags[atom] = new MoveTag(id, left, role);
		}

		private static void Mark(Dictionary<ParagraphAtom, MoveTag> tags, IReadOnlyList<ParagraphAtom> atoms, int id, bool left, MoveAtomRole role)
		{
			foreach (var atom in atoms) tags[atom] = new MoveTag(id, left, role);
		}

		/// <summary>
		/// Sentinel slots are skipped, so the result can be shorter than count.
		/// </summary>
		private static IReadOnlyList<ParagraphAtom> Slice(IReadOnlyList<ParagraphAtom> atoms, int start, int count)
		{
			var result = new List<ParagraphAtom>();
			for (var i = start; i < start + count && i < atoms.Count; i++)
				if (atoms[i] is { } atom) result.Add(atom);
			return result;
		}

		/// <summary>
		/// Pairs each deletion half with the insertion half of the same Id. Length is the shorter
		/// core length and distance compares the two tracks' positions.
		/// </summary>
		private static void DemoteDistantMoves(EditScript script, Track left, Track right)
		{
			var delHalves = script.Where(node => node.Value is Move && node.Value.Ins is { Length: 0 }).ToArray();
			var insHalves = script.Where(node => node.Value is Move && node.Value.Del is { Length: 0 })
				.ToDictionary(node => ((Move)node.Value).Id);

			foreach (var delNode in delHalves)
			{
				// ToDictionary throws on a repeated Id, and the indexer throws if a deletion half
				// has no insertion partner.
				var insNode = insHalves[((Move)delNode.Value).Id];
				var length = System.Math.Min(CoreLength(delNode.Value.Del), CoreLength(insNode.Value.Ins));
				var distance = System.Math.Abs(left.Position(delNode.Key.Left) - right.Position(insNode.Key.Right));

				if (!IsPlausibleDistance(distance, length))
				{
					Demote(script, delNode);
					Demote(script, insNode);
				}
			}
		}

		/// <summary>
		/// A length of 200 or more passes at any distance. Otherwise 500 or less always passes.
		/// Length 30 passes at 800 but fails at 1200, and length 100 passes at 2500. Length 0
		/// always fails.
		/// </summary>
		private static bool IsPlausibleDistance(int distance, int length)
		{
			if (length == 0) return false;
			if (length >= 200) return true;
			if (distance <= 500) return true;
			if (length < 50) return distance < 1000;
			return distance < 3000;
		}

		/// <summary>
		/// Swaps the move for a plain DelIns of the same text at the same key, with the default
		/// label.
		/// </summary>
		private static void Demote(EditScript script, ISkipListNode<Key, Operation> node)
		{
			var replacement = new EditScript(node.Key.Left, node.Key.Right);
			replacement.AppendDelIns(node.Value.Del, node.Value.Ins, default(DelInsLabel));
			script.ReplaceRange(replacement);
		}

		/// <summary>
		/// Strips leading and trailing underscores and whitespace. "__ab c " gives 7-2-1=4. For
		/// all-filler text the overlapping counts go negative and are clamped to 0.
		/// </summary>
		private static int CoreLength(StringBuilder builder)
		{
			var text = builder.ToString();
			var leading = text.TakeWhile(IsFiller).Count();
			var trailing = text.Reverse().TakeWhile(IsFiller).Count();
			return System.Math.Max(0, text.Length - leading - trailing);
		}

		private static bool IsFiller(char c)
		{
			return c == '_' || char.IsWhiteSpace(c);
		}

		private enum Kind
		{
			Left = 1,
			Right,
			Common
		}

		/// <summary>
		/// Three parallel lists with one entry per corpus character: the character, its atom (null
		/// for sentinels) and its position.
		/// </summary>
		private sealed class Track
		{
			private readonly List<char> corpus = new List<char>();
			private readonly List<ParagraphAtom?> atoms = new List<ParagraphAtom?>();
			private readonly List<int> positions = new List<int>();

			public Track(SpecialCharacterManager characters) => Sentinel = characters.GetNextSpecialCharacter();

			public char Sentinel { get; }

			public bool IsEmpty => atoms.TrueForAll(atom => atom is null);

			/// <summary>
			/// Entries can still be null at sentinel slots, and Mark and Slice skip them.
			/// </summary>
			public IReadOnlyList<ParagraphAtom> Atoms => atoms!;

			public string Corpus => new(corpus.ToArray());

			/// <summary>
			/// Clamps the index into range, so out-of-range ids read the first or last position.
			/// </summary>
			public int Position(int id) => positions[System.Math.Min(System.Math.Max(id, 0), positions.Count - 1)];

			public void Append(IReadOnlyList<ParagraphAtom> items, ref int abs)
			{
				// Consecutive units are split by one sentinel. Once anything is written, including
				// a sealed series, every later unit gets one.
				if (corpus.Count > 0)
				{
					corpus.Add(Sentinel);
					atoms.Add(null);
					positions.Add(abs);
				}

				// Each diffable atom advances the position by one, which matches ContentLength.
				foreach (var atom in items.Where(atom => atom.IsDiffable))
				{
					corpus.Add(atom.DiffChar);
					atoms.Add(atom);
					positions.Add(abs);
					abs++;
				}
			}

			/// <summary>
			/// All gap sentinels share the position at which the series ended.
			/// </summary>
			public void SealSeries(int abs)
			{
				for (var i = 0; i < SeriesGapLength; i++)
				{
					corpus.Add(Sentinel);
					atoms.Add(null);
					positions.Add(abs);
				}
			}
		}

		/// <summary>
		/// Keys the dictionaries by atom identity, so atoms that compare equal by value still get
		/// separate tags.
		/// </summary>
		private sealed class ReferenceComparer : IEqualityComparer<ParagraphAtom>
		{
			public static readonly ReferenceComparer Instance = new ReferenceComparer();

			public bool Equals(ParagraphAtom? a, ParagraphAtom? b) => ReferenceEquals(a, b);

			public int GetHashCode(ParagraphAtom a) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(a);
		}
	}
}
