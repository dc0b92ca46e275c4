/*
 * Flattens the line fragments of the ordered block fragments into one sequence. It then cuts that
 * sequence into line buckets between neighbouring fragments where either one is fanned text or
 * their vertical overlap is too small.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction
{
	public class BlockFragmentsToLineBucketsConverter
	{
		public IEnumerable<LineBucket> Run(
			IEnumerable<BlockFragment> orderedBlockFragments
		) => ConvertToLineBuckets(orderedBlockFragments.SelectMany(blockFragment => blockFragment.LineFragments));
		
		private static IEnumerable<LineBucket> ConvertToLineBuckets(IEnumerable<Fragment> lineFragments) =>
			lineFragments
				.Split((a, b) => a.IsFannedText || b.IsFannedText // Forcing FannedText into its own Paragraph. 
					   || OverlapTooLittleVertically(a, b))
				.Select(fragments => new LineBucket(fragments));

		private static bool OverlapTooLittleVertically(Fragment a, Fragment b)
		{
			var bottom = Math.Min(a.Rectangle.Bottom - a.Rectangle.Height * 0.1, b.Rectangle.Bottom - b.Rectangle.Height * 0.1);
			var top = Math.Max(a.Rectangle.Top + a.Rectangle.Height * 0.1, b.Rectangle.Top + b.Rectangle.Height * 0.1);
			// Example: two height-10 boxes at 0..10 trim to 1..9, giving an overlap of 8 against a
			// required 0.5*(1+1+8)=5, so they stay together; moving one down by 4 leaves an
			// overlap of 4 and splits them.
			var requiredOverlap = 0.5 * (0.1 * a.Rectangle.Height + 0.1 * b.Rectangle.Height
			                             + 0.8 * Math.Min(a.Rectangle.Height, b.Rectangle.Height));

			return bottom - top < requiredOverlap;
		}
	}
}
