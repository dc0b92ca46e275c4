/*
 * Bundles a reading order of integer indices with a list of string-keyed integer weight maps,
 * keeping both lists exactly as passed in.
 */
using System.Collections.Generic;

namespace Lornetec.PDF.PDFiumTextExtraction
{
	public class AugmentedReadingOrder
	{
		public readonly IReadOnlyList<int> ReadingOrder;
		public readonly IReadOnlyList<Dictionary<string, int>> EdgeWeights;

		public AugmentedReadingOrder(IReadOnlyList<int> readingOrder, IReadOnlyList<Dictionary<string, int>> edgeWeights)
		{
			ReadingOrder = readingOrder;
			EdgeWeights = edgeWeights;
		}
	}
}
