/*
 * Decides whether a redline comparison goes to the layout-agnostic engine, based on the output
 * type, a feature setting and both file extensions.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonExecution
{
	internal static class LayoutAgnosticRedlineRouting
	{
		public static bool UsesLayoutAgnostic(
			ComparisonOutput outputType,
			FileExtension left,
			FileExtension right)
		{
			bool redlineFamily = outputType == ComparisonOutput.Redline ||
				outputType == ComparisonOutput.RedlineDocx;
			if (!redlineFamily)
				return false;

			if (FeatureConfigurationRegistry.PdfRedlineEngine.Value == PdfRedlineEngine.Classic)
				return false;

			// At least one side must be a PDF. For example, DOCX against DOCX returns false, while
			// DOCX against PDF returns true.
			return (left.IsDocx() && right.IsPdf()) ||
				(left.IsPdf() && right.IsDocx()) ||
				(left.IsPdf() && right.IsPdf());
		}
	}
}
