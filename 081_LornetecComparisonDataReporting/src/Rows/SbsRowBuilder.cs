using System.Collections.Generic;
using System.Linq;
using Lornetec.ComparisonData.Reporting.Model;

namespace Lornetec.ComparisonData.Reporting.Rows
{
	/// <summary>
	/// Builds the side-by-side primary change row — the original/modified token labels for a change.
	/// </summary>
	public sealed class SbsRowBuilder
	{
		private readonly TokenGraph _graph;
		private readonly OperationTheme _theme;

		public SbsRowBuilder(TokenGraph graph, OperationTheme theme)
		{
			_graph = graph;
			_theme = theme;
		}

		/// <summary>Colored text segment for a change label using the highlight shades.</summary>
		private static TextSegment HighlightText(string text, OperationShades shades) => new TextSegment
		{
			Text = text,
			Color = shades?.HighlightContrast ?? "#000000",
			BackgroundColor = shades != null ? shades.Highlight : "transparent",
		};

		/// <summary>
		/// Builds primary change row segments for side-by-side context with colored highlight backgrounds.
		/// Returns the segments, the formatted location summary, and (when requested) collected token IDs.
		/// </summary>
		public (List<TextSegment> Segments, string Location, List<string> TokenIds) Build(
			ReportOperation operation, bool includeTokenIds)
		{
			// Original and modified tokens are flattened separately, so a move gathers its parts'
			// tokens from each document in turn.
			var originalTokens = _graph.GetNestedOperationTokensFlattened(operation, "original");
			var modifiedTokens = _graph.GetNestedOperationTokensFlattened(operation, "modified");

			List<string> tokenIds = null;
			if (includeTokenIds)
			{
				// Token IDs are collected only on request; otherwise the third tuple item stays
				// null rather than empty.
				tokenIds = new List<string>(originalTokens.Count + modifiedTokens.Count);
				tokenIds.AddRange(originalTokens.Select(t => t.Id));
				tokenIds.AddRange(modifiedTokens.Select(t => t.Id));
			}

			// Only the first token of each side decides the location, so later tokens on other
			// pages are not reflected.
			var location = FormatChangeLocation(originalTokens.Count > 0 ? originalTokens[0] : null,
				modifiedTokens.Count > 0 ? modifiedTokens[0] : null);

			var original = JoinTextChanges(originalTokens);
			var modified = JoinTextChanges(modifiedTokens);

			var segments = BuildChangeSegments(operation.Kind, original, modified);
			return (segments, location, tokenIds);
		}

		/// <summary>
		/// Tokens without a value are skipped, so an empty or all-valueless list joins to an empty
		/// string.
		/// </summary>
		private static string JoinTextChanges(List<ReportToken> tokens) => string.Join(" ",
			tokens.Where(t => t.HasValue).Select(t => t.Value));

		private List<TextSegment> BuildChangeSegments(string kind, string original, string modified)
		{
			// Text on both sides is shown as a replacement whatever the operation kind, with the
			// kind's shades unused.
			if (original.Length > 0 && modified.Length > 0)
			{
				return new List<TextSegment>
				{
					HighlightText("`" + original + "`", _theme.ReplaceDelete),
					HighlightText(" changed to ", null),
					HighlightText("`" + modified + "`", _theme.ReplaceInsert),
				};
			}

			var shades = ShadesForKind(kind);
			// When both sides are empty the row still gets one segment with empty text.
			var text = original.Length > 0 ? original : modified.Length > 0 ? modified : string.Empty;
			return new List<TextSegment> { HighlightText(text, shades) };
		}

		/// <summary>
		/// Unknown kinds give null shades, which HighlightText renders as black text on a
		/// transparent background.
		/// </summary>
		private OperationShades ShadesForKind(string kind) => kind switch
		{
			"match" or "inline-sub-match" => _theme.Match,
			"insertion" => _theme.Insert,
			"deletion" => _theme.Delete,
			"modification" => _theme.Modify,
			"move-origin" => _theme.MoveFrom,
			"move-destination" => _theme.MoveTo,
			"ignored-region" => _theme.Ignore,
			_ => null,
		};

		/// <summary>
		/// Formats a change location as the one-based page of the first region of the original token,
		/// falling back to the modified token. Tokens with an address use the address summaries instead,
		/// joined as "original - modified".
		/// </summary>
		private static string FormatChangeLocation(ReportToken original, ReportToken modified)
		{
			var originalPaged = original?.HasAddress == true;
			var modifiedPaged = modified?.HasAddress == true;
			// An address on either token takes precedence over region pages; a side without one
			// leaves an empty part, e.g. "p3 - " style output with nothing after the dash.
			if (originalPaged || modifiedPaged)
			{
				var originalPart = originalPaged ? ElasticAddress.LocationSummary((System.Text.Json.JsonElement)original.Address) : string.Empty;
				var modifiedPart = modifiedPaged ? ElasticAddress.LocationSummary((System.Text.Json.JsonElement)modified.Address) : string.Empty;
				return originalPart + " - " + modifiedPart;
			}

			var page1 = original?.HasRegions == true && original.Regions.Count > 0
				? original.Regions[0].PageIndex
				: null;

			var page2 = modified?.HasRegions == true && modified.Regions.Count > 0
				? modified.Regions[0].PageIndex
				: null;

			if (!page1.HasValue && !page2.HasValue)
			{
				return string.Empty;
			}

			// Page indexes are zero-based, so index 0 is shown as "1"; the original token's page
			// wins when both exist.
			var zeroBased = page1 ?? page2!.Value;
			return (zeroBased + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
