/*
 * Groups line fragments into one block: the constructor snapshots them, requires at least one, and
 * caches their bounding rectangle; ToString prints each line fragment on its own tab-indented
 * line.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction
{
	public class BlockFragment
	{
		private readonly IReadOnlyList<Fragment> _lineFragments;
		private readonly Rectangle _rectangle;

		public IReadOnlyList<Fragment> LineFragments => _lineFragments;
		public Rectangle Rectangle => _rectangle;

		public BlockFragment(IEnumerable<Fragment> lineFragments)
		{
			// ToArray copies the sequence, so later changes to the caller's source cannot put the
			// lines out of step with the cached rectangle.
			_lineFragments = lineFragments.ToArray();
			Assert.That(LineFragments.Count > 0, "Cannot construct a BlockFragment with no contained LineFragments.");

			_rectangle = Rectangle.BoundingRectangle(LineFragments.Select(lineFragment => lineFragment.Rectangle));
		}

		public override string ToString()
		{
			return "BlockFragment {\n\t" + LineFragments.Select(lineFragment => lineFragment.ToString()).StringJoin("\n\t") + "\n}";
		}
	}
}
