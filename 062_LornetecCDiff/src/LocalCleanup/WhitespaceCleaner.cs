/*
 * Splits each change whose deleted and inserted texts differ only in surrounding whitespace into
 * whitespace DelIns pieces around an Equal core, editing the script in place.
 */
using System;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.CDiff.LocalCleanup
{
	static class WhitespaceCleaner
	{
		public static void WhitespaceCleanup(EditScript diff)
		{
			var node = diff.FirstOrDefault();
			while (node != null)
			{
				var op = node.Value;

				if ((op.Op == Op.DelIns) && (op.Del.Length > 0) && (op.Ins.Length > 0))
				{
					// Example: Del "  foo\n" and Ins "foo " give DelIns("  ",""), Equal "foo",
					// DelIns("\n"," "). Whitespace pairs that are empty on both sides are omitted.
					var (leadingWhitespace, middle, trailingWhitespace) = SplitWhitespace0(op.Del.ToString());
					var (leadingWhitespace_, middle_, trailingWhitespace_) = SplitWhitespace0(op.Ins.ToString());

					if (middle.Length > 0
					    && middle == middle_)
					{
						var replacement = new EditScript(node.Key.Left, node.Key.Right);
						if ((leadingWhitespace.Length != 0) || (leadingWhitespace_.Length != 0))
						{
							replacement.AppendDelIns(leadingWhitespace, leadingWhitespace_);
						}

						replacement.AppendEqual(middle);
						if ((trailingWhitespace.Length != 0) || (trailingWhitespace_.Length != 0))
						{
							replacement.AppendDelIns(trailingWhitespace, trailingWhitespace_);
						}

						node = diff.ReplaceRange(replacement);
					}
				}

				// node is whatever ReplaceRange returned, and the walk continues from its Next.
				node = node?.Next;
			}
		}

		private static (string leadingWhitespace, string middle, string trailingWhitespace)
			SplitWhitespace0(string str)
		{
			// For an all-whitespace string the returned middle is empty and the whole string
			// counts as leading whitespace, so the caller leaves that change alone.
			var middle = str.TrimStart();
			var leadingWhitespace = str.Substring(0, (str.Length - middle.Length));

			var part2 = middle.TrimEnd();
			var trailingWhitespace = str.Substring(leadingWhitespace.Length + part2.Length);
			Assert.That(leadingWhitespace + part2 + trailingWhitespace == str,
				"leadingWhitespace + middle + trailingWhitespace == str");

			return (leadingWhitespace, part2, trailingWhitespace);
		}
	}
}
