/*
 * Tries the strong-key aligner first and uses row fingerprints only if it fails; the out value
 * comes from the last aligner tried.
 */
using Aspose.Cells;

namespace Lornetec.Xlsx.Redline.Comparison.RowAlignment
{
	internal static class QuickRowAligner
	{
		public static bool TryAlignRows(
			Worksheet left,
			Worksheet right,
			IReadOnlyList<MaybePair> colAlignments,
			out IReadOnlyList<MaybePair> rowAlignments)
		{
			return StrongKeyRowAligner.TryAlignRows(left, right, colAlignments, out rowAlignments)
				|| RowFingerprintAligner.TryAlignRows(left, right, colAlignments, out rowAlignments);
		}
	}
}
