/*
 * Fixed file names for a comparison's outputs: three JSON result files plus left and right PDFs.
 */
namespace Lornetec.CompareMessaging
{
	public static class CompareResultFiles
	{
		public const string Changes = "changes.json";
		public const string Summary = "summary.json";
		public const string Scrollmap = "scrollmap.json";

		public const string OriginalPdf = "left.pdf";
		public const string ModifiedPdf = "right.pdf";
	}
}
