/*
 * Merges nearby unlabelled DelIns changes, together with the short text between them, into one
 * larger change, so that small coincidental matches stop splitting the diff. A single pass over
 * the script keeps a stack of earlier candidate changes, each stored with the move lengths summed
 * up to when it was added. A new change is merged with the newest candidate whose gap, less the
 * move text in between, is at most f of the smaller change size. Equal text containing a sentinel
 * character clears the stack, and sentinels are left out of size measurements. Merging rewrites
 * the script in place through ReplaceRange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CDiff.LocalCleanup
{
	static class SpuriousMatchCleaner
	{
		public static EditScript RemoveSpuriousMatches(EditScript diff, Func<int, int> f = null, char[] sentinels = null)
		{
			// Default f grows toward 20 with integer division: f(0)=0, f(5)=4, f(20)=10,
			// f(180)=18.
			f ??= static (x) => 20 * x / (x + 20);

			var candidates = new LinkedList<(ISkipListNode<Key, Operation> node, int appendedLeft, int appendedRight)>();
			var appendedLeft = 0;
			var appendedRight = 0;

			// Iterating an array lets ReplaceRange change the script during the walk.
			foreach (ISkipListNode<Key, Operation> node_ in diff.ToArray())
			{
				var node = node_;

				if (node.Value.Op == Op.Eq)
				{
					if (sentinels != null
					    && node.Value.Eq.ToString().Any(c => c.IsAnyOf(sentinels)))
					{
						candidates.Clear();
					}
				}
				else if (node.Value.Op == Op.Move)
				{
					// Move text is summed so that later gaps can subtract the move text lying
					// between two changes.
					appendedLeft += node.Value.Del.Length;
					appendedRight += node.Value.Ins.Length;
				}
				else
				{
					// All is true for empty text, so a change whose deleted and inserted texts are
					// both whitespace or empty never becomes a candidate.
					if (node.Value.Del.ToString().All(Char.IsWhiteSpace)
					    && node.Value.Ins.ToString().All(Char.IsWhiteSpace))
					{
						continue;
					}

					if (((DelIns) node.Value).Label == DelInsLabel.None)
					{
						var (xLen, yLen) = MeasureXySpans0(node);
						var size = MaxXorYSize0(node, sentinels);
						var doReduce = true;

						while (doReduce)
						{
							doReduce = false;

							for (var current_ = candidates.Last; current_ != null; current_ = current_.Previous)
							{
								var ((yNode, yAppendedLeft, yAppendedRight), current) = (current_.Value, current_);
								// This is the gap from the candidate's end to this node's start on
								// each side, less the move lengths added since the candidate was
								// recorded. A zero gap means the two are adjacent and nothing is
								// merged.
								var (xLenDiff, yLenDiff) = MeasureDelta(yNode, node);
								xLenDiff -= (appendedLeft - yAppendedLeft);
								yLenDiff -= (appendedRight - yAppendedRight);
								var maxLenDiff = Math.Max(xLenDiff, yLenDiff);
								if (maxLenDiff == 0)
								{
									continue;
								}

								// yLen_ holds the candidate's sentinel-free left length and xLen_
								// its right length. The sum below is zero when no side has text in
								// both changes, e.g. a candidate that only deletes and a node that
								// only inserts.
								var (yLen_, xLen_) = MeasureXySpans0(yNode, sentinels);

								if ((yLen_ * xLen + xLen_ * yLen) == 0)
								{
									continue;
								}

								var minXyComplexity = Math.Min(Math.Max(yLen_, xLen_), size);
								// Example with default f: when both sizes are 20, a gap of up to
								// 10 characters is merged.
								if (maxLenDiff > f(minXyComplexity))
								{
									continue;
								}

								// Candidates newer than the matched one lie inside the merged
								// range, so they are dropped together with it.
								while (candidates.Last != current)
								{
									candidates.RemoveLast();
								}

								candidates.Remove(current);

								var del = yNode.Key;
								var insEnd = node.Key + node.Value;
								// The merged range runs from the candidate's start to the node's
								// end; Equal text in it goes through Append, and DelIns are copied
								// without their labels.
								var sub = new EditScript(del.Left, del.Right);
								foreach (Operation op in diff.GetRange(del, insEnd).Values)
								{
									switch (op)
									{
										case Equal eq:
											var text = op.Eq.ToString();
											Append(sub, text);
											break;
										case DelIns delIns:
											sub.AppendDelIns(op.Del.ToString(), op.Ins.ToString());
											break;
										case Move move:
											sub.AppendMove(op.Del.ToString(), op.Ins.ToString(), move.Id, move.Edits);
											break;
									}
								}

								node = diff.ReplaceRange(sub) ?? throw new InvalidOperationException("ReplaceRange returned null");
								Assert.That(node.Value.Op == Op.DelIns, "first node of replacement range is not DelIns");
								// ReplaceRange returns the first node of the replacement. Stepping
								// Count-1 times reaches its last node, which becomes the current
								// node for another reduction pass.
								for (var j = 0; j < (sub.Values.Count - 1); j++)
								{
									node = node.Next;
								}

								Assert.That(node.Value.Op == Op.DelIns, "last node of replacement range is not DelIns");
								size = MaxXorYSize0(node, sentinels);

								doReduce = true;

								// modification pushes dropped preceding candidates off the end of the list
								break;
							}
						}

						// modifications may have removed subsequent candidates
						while ((candidates.Last != null)
						       && (MaxXorYSize0(candidates.Last.Value.node, sentinels) < size))
						{
							candidates.RemoveLast();
						}

						// prune candidates that are too far from the current node
						while (candidates.Last != null)
						{
							var (candidate, o1, o2) = candidates.Last.Value;

							var (dx, dy) = MeasureDelta(candidate, node);
							(dx, dy) = (dx - appendedLeft + o1, dy - appendedRight + o2);

							// A candidate stays only while its move-adjusted gap is within f of
							// its own size, and the scan stops at the first one still in reach.
							if (Math.Max(dx, dy) <= f(MaxXorYSize0(candidate, sentinels)))
							{
								break;
							}

							candidates.RemoveLast();
						}

						// Each pushed entry records the move totals at this point, for later gap
						// adjustment.
						candidates.AddLast((node, appendedLeft, appendedRight));
					}
				}
			}

			return diff;
		}

		private static (int lengthInX, int lengthInY) MeasureXySpans0(ISkipListNode<Key, Operation> node)
		{
			var (left0, right0) = node.Key;
			// Key plus Operation gives the key just past the node, so the differences are the raw
			// spans on each side.
			var (left1, right1) = node.Key + node.Value;
			return (left1 - left0, right1 - right0);
		}

		private static (int lengthInX, int lengthInY) MeasureXySpans0(ISkipListNode<Key, Operation> node,
			char[] sentinels)
		{
			if (sentinels == null)
			{
				return MeasureXySpans0(node);
			}

			// Sentinel characters are removed before measuring; e.g. with sentinel '\n', deleted
			// text "a\nb" counts as 2.
			var delText = node.Value.Del.ToString();
			var insText = node.Value.Ins.ToString();
			foreach (var s in sentinels.Select((s) => s.ToString()))
			{
				delText = delText.Replace(s, "");
				insText = insText.Replace(s, "");
			}

			return (delText.Length, insText.Length);
		}

		private static int MaxXorYSize0(ISkipListNode<Key, Operation> c, char[] sentinels)
		{
			var (xSize, ySize) = MeasureXySpans0(c, sentinels);
			return Math.Max(xSize, ySize);
		}

		private static (int diff_x, int diff_y) MeasureDelta(ISkipListNode<Key, Operation> xNode,
			ISkipListNode<Key, Operation> yNode)
		{
			(int xEndLeft, int xEndRight) = xNode.Key + xNode.Value;
			(int yStartLeft, int yStartRight) = yNode.Key;
			// The first node must end at or before the second starts on both sides, so both
			// returned gaps are non-negative.
			Assert.That(xEndLeft <= yStartLeft, "xEndLeft <= yStartLeft");
			Assert.That(xEndRight <= yStartRight, "xEndRight <= yStartRight");
			return (yStartLeft - xEndLeft, yStartRight - xEndRight);
		}

		/// <summary>
		/// Holds the newline and tab characters that Append uses as boundaries.
		/// </summary>
		private static readonly char[] Newlines = { '\n', '\t' };

		static void Append(EditScript c, string t)
		{
			// Equal text inside a merged range stays Equal only from its first to its last
			// boundary character, inclusive; the rest is deleted and reinserted. Example:
			// "ab\ncd\nef" gives DelIns "ab", Equal "\ncd\n", DelIns "ef", while text with fewer
			// than two boundary positions becomes one DelIns.
			var index0 = t.IndexOfAny(Newlines);
			if (index0 == -1)
			{
				c.AppendDelIns(t, t);
				return;
			}

			var index1 = t.LastIndexOfAny(Newlines);
			if (index0 == index1)
			{
				c.AppendDelIns(t, t);
				return;
			}

			if (index0 > 0)
			{
				var t0 = t.Substring(0, index0);
				c.AppendDelIns(t0, t0);
			}

			string t1 = t.Substring(index0, index1 - index0 + 1);
			c.AppendEqual(t1);
			if (index1 < (t.Length - 1))
			{
				var t2 = t.Substring(index1 + 1);
				c.AppendDelIns(t2, t2);
			}
		}
	}
}
