/*
 * Deserializes comparison JSON into four groups: document tokens keyed by document, and
 * operations, move details and comment details keyed by comparison context. Parse uses the shared
 * ComparisonDataJson.Options, and a JSON null literal yields an empty instance instead of null.
 * Each property starts as an empty container, so a member absent from the JSON keeps that default.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Lornetec.ComparisonData.Converters.Ideal;

namespace Lornetec.ComparisonData.Reporting.Model
{
	/// <summary>Ideal comparison data parsed for reporting.</summary>
	public sealed class ReportComparisonData
	{
		/// <summary>
		/// Parses Ideal comparison JSON.
		/// </summary>
		public static ReportComparisonData Parse(string idealDataJson) =>
			JsonSerializer.Deserialize<ReportComparisonData>(idealDataJson, ComparisonDataJson.Options)
			?? new ReportComparisonData();

		/// <summary>
		/// TokenGraph reads this through its Original, Modified and Inline token lists.
		/// </summary>
		[JsonPropertyName("documentTokens")]
		public ByDocumentContext DocumentTokens { get; set; } = new ByDocumentContext();

		[JsonPropertyName("comparisonOperations")]
		public ByComparisonContext<ReportOperation> ComparisonOperations { get; set; } = new ByComparisonContext<ReportOperation>();

		[JsonPropertyName("moveOperationDetails")]
		public ByComparisonContext<ReportMoveOperationDetails> MoveOperationDetails { get; set; } = new ByComparisonContext<ReportMoveOperationDetails>();

		[JsonPropertyName("commentDetails")]
		public ByComparisonContext<ReportCommentDetails> CommentDetails { get; set; } = new ByComparisonContext<ReportCommentDetails>();
	}
}
