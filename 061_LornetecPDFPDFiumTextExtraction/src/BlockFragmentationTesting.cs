/*
 * Projects each fragment to its rectangle, keeping input order, and hands that list to
 * BlockFragmentation.CreateClusterEdgeAssociations, returning its pair of index arrays unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.Utilities.NetStandard.Tuples;

namespace Lornetec.PDF.PDFiumTextExtraction
{
	public static class BlockFragmentationTesting
	{
		public static NotNullTuple<int[], int[]> FindIndicesOfUpperAndLowerNearestNeighbours(
			IReadOnlyList<Fragment> fragments
		) => BlockFragmentation.CreateClusterEdgeAssociations(fragments.Select(fragment => fragment.Rectangle).ToList());
	}
}
