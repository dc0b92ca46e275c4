using System.Collections.Generic;
using System.Text.RegularExpressions;
using Lornetec.ComparisonData.Reporting.Model;

namespace Lornetec.ComparisonData.Reporting.Rows
{
	/// <summary>
	/// Builds the sub-operation highlighting segments — the colored tokens shown beneath a
	/// change's primary row, split so that runs of two or more dots form their own segments.
	/// </summary>
	public sealed class SubOperationSegments
	{
		/// <summary>
		/// The capture group matters only for readability here; splitting is done by hand from
		/// match positions, and a single dot never matches.
		/// </summary>
		private static readonly Regex DotSplitRegex = new Regex(@"(\.\.+)", RegexOptions.Compiled);

		private readonly TokenGraph _graph;
		private readonly OperationTheme _theme;
		private readonly string _comparisonContext;

		public SubOperationSegments(TokenGraph graph, OperationTheme theme, string comparisonContext)
		{
			_graph = graph;
			_theme = theme;
			_comparisonContext = comparisonContext;
		}

		/// <summary>Preferred document context for a leaf sub-operation, by operation kind.</summary>
		internal static string ContentContextBias(string kind) => kind switch
		{
			"insertion" => "modified",
			"deletion" => "original",
			_ => null,
		};

		/// <summary>
		/// The document context a container holding its sub-operations directly is drawn from.
		/// The leaves of a move origin are resolved from the original document, all others from
		/// the modified document.
		/// </summary>
		private static string PrimaryDocumentContextForSubOperations(string operationKind) =>
			operationKind == "move-origin" ? "original" : "modified";

		/// <summary>Builds colored segments from moving sub operations (match/replacement types), preserving colors and structure.</summary>
		public List<TextSegment> ForSubOperations(string operationKind,
			IReadOnlyList<IOperationLike> subOperations)
		{
			var primaryDocumentContext = PrimaryDocumentContextForSubOperations(operationKind);

			// Moves drawn inline show only the original half, so every leaf is read from the
			// original document and later marked as a match instead of a delete.
			var suppressDeleteHalfInline = _comparisonContext == "inline"
				&& operationKind == "move-origin";

			var segments = new List<TextSegment>();
			foreach (var subOp in subOperations)
			{
				// Insertions and deletions keep the document they exist in; other kinds fall back
				// to the container's document.
				var preferredDocumentContext = ContentContextBias(subOp.Kind) ?? primaryDocumentContext;
				var nested = ForSubOperation(subOp,
					suppressDeleteHalfInline ? "original" : preferredDocumentContext);
				segments.AddRange(nested);
			}

			// Runs after collection so it overrides the flags set per sub-operation, including
			// pieces produced by dot splitting.
			if (suppressDeleteHalfInline)
			{
				foreach (var segment in segments)
				{
					segment.IsMoveSubOperationMatch = true;
					segment.IsMoveSubOperationDelete = false;
				}
			}

			return segments;
		}

		/// <summary>
		/// Builds highlight segments for a sub-operation, classifying replacement sub-operations and
		/// retrieving their text tokens directly from the operation by token IDs.
		/// </summary>
		private List<TextSegment> ForSubOperation(IOperationLike sub, string contentDocumentContext, bool highlightAmbiguousDotSequences = true)
		{
			var isReplacement = sub.Kind == "replacement";

			List<TextSegment> segments;
			// Replacements yield both halves, original then modified, each colored for its own
			// side, unless an inline comparison reads them from the original document only.
			if (highlightAmbiguousDotSequences && isReplacement
				&& !(_comparisonContext == "inline" && contentDocumentContext == "original"))
			{
				segments = ReplacementSubOperationSegments(sub, highlightAmbiguousDotSequences);
			}
			else
			{
				// Inline sub-match tokens are always retrieved from the modified document context.
				var effectiveDocumentContext = sub.Kind == "inline-sub-match"
					? "modified"
					: contentDocumentContext;

				// The unadjusted context is passed for coloring while the effective one drives
				// token lookup, so an inline sub-match reads modified tokens but is colored for
				// the requested context.
				segments = StandardSubOperationSegments(sub, contentDocumentContext,
					isReplacement: isReplacement,
					highlightAmbiguousDotSequences: highlightAmbiguousDotSequences,
					effectiveDocumentContext: effectiveDocumentContext);
			}

			// Split segments with ambiguous periods (sequences of two or more) as these may be confused with a line termination in certain configurations.
			return SplitSegmentsByAmbiguousDotSequences(segments);
		}

		private List<TextSegment> ReplacementSubOperationSegments(IOperationLike sub, bool highlightAmbiguousDotSequences)
		{
			var segments = new List<TextSegment>();
			segments.AddRange(OperationTextSegments(sub,
				"original", true, null, highlightAmbiguousDotSequences, "original"));
			segments.AddRange(OperationTextSegments(sub,
				"modified", null, true, highlightAmbiguousDotSequences, "modified"));

			return segments;
		}

		private List<TextSegment> StandardSubOperationSegments(IOperationLike sub, string documentContext,
			bool isReplacement, bool highlightAmbiguousDotSequences, string effectiveDocumentContext)
		{
			var del = sub.Kind == "deletion";
			var ins = sub.Kind == "insertion";

			return OperationTextSegments(sub, documentContext, isDelete: del, isInsert: ins,
				highlightAmbiguousDotSequences: highlightAmbiguousDotSequences, effectiveDocumentContext: effectiveDocumentContext);
		}

		private List<TextSegment> OperationTextSegments(IOperationLike sub, string documentContext, bool? isDelete, bool? isInsert,
			bool highlightAmbiguousDotSequences, string effectiveDocumentContext)
		{
			// In the inline comparison tokens are looked up in the inline token map, while the
			// root IDs still come from the effective document.
			var colorContext = _comparisonContext == "inline" ? "inline" : effectiveDocumentContext;
			var tokens = _graph.FetchTextValueTokens(
				sub.TokenId, colorContext, effectiveDocumentContext, 100);

			if (tokens.Count == 0)
			{
				return new List<TextSegment>();
			}

			var (color, backgroundColor) = HighlightColorsForContext(sub.Kind, documentContext);

			var segments = new List<TextSegment>(tokens.Count);
			foreach (var token in tokens)
			{
				// The move flags stay null when dot highlighting is off, distinguishing "not
				// evaluated" from false.
				var segment = new TextSegment
				{
					Text = token.Value ?? string.Empty,
					IsMoveSubOperationDelete = highlightAmbiguousDotSequences ? isDelete : null,
					IsMoveSubOperationInsert = highlightAmbiguousDotSequences ? isInsert : null,
					IsMoveSubOperationMatch = highlightAmbiguousDotSequences ? sub.Kind == "inline-sub-match" : null,
					Tooltip = null,
					PageIndex = token.HasRegions && token.Regions.Count > 0
						? token.Regions[0].PageIndex
						: null,
					Color = color,
					BackgroundColor = backgroundColor,
				};

				// Only symbol tokens carry their own font into the segment.
				if (token.Kind == "symbol")
				{
					segment.FontFamily = token.Font;
				}

				segments.Add(segment);
			}

			return segments;
		}

		/// <summary>Resolves the highlight colors for a sub-operation kind relative to a document context.</summary>
		private (string Color, string BackgroundColor) HighlightColorsForContext(string kind, string documentContext)
		{
			var shades = ShadesForKind(kind, documentContext);
			return (shades?.HighlightContrast ?? "#212121", shades?.Highlight ?? "transparent");
		}

		/// <summary>
		/// Insertion and deletion are colored only in their own document; elsewhere they fall back
		/// to the neutral default colors.
		/// </summary>
		private OperationShades ShadesForKind(string kind, string documentContext) => kind switch
		{
			"insertion" => documentContext == "modified" ? _theme.Insert : null,
			"deletion" => documentContext == "original" ? _theme.Delete : null,
			"match" or "inline-sub-match" or "move-origin"
				or "move-destination" => documentContext == "original"
					? _theme.MoveFrom : _theme.MoveTo,
			"replacement" => documentContext == "original" ? _theme.ReplaceDelete
				: documentContext == "modified" ? _theme.ReplaceInsert : null,
			_ => null,
		};

		private static List<TextSegment> SplitSegmentsByAmbiguousDotSequences(List<TextSegment> segments)
		{
			var result = new List<TextSegment>();
			foreach (var segment in segments)
			{
				foreach (var piece in SplitTextByAmbiguousDotSequences(segment.Text))
				{
					// Each piece is a clone so color, page and move flags carry over to every
					// split part.
					var splitSegment = segment.Clone();
					splitSegment.Text = piece;
					splitSegment.IsAmbiguousDotSequence = DotSplitRegex.IsMatch(piece);
					result.Add(splitSegment);
				}
			}

			return result;
		}

		/// <summary>Splits a token's text into its non-dot portions interleaved with each dot sequence (two or more dots kept whole).</summary>
		private static List<string> SplitTextByAmbiguousDotSequences(string text)
		{
			var pieces = new List<string>();
			var lastIndex = 0;
			foreach (Match match in DotSplitRegex.Matches(text))
			{
				// Leading, trailing and adjacent dot runs yield empty pieces, e.g. "..a" gives "",
				// "..", "a"; those empty segments are kept.
				pieces.Add(text.Substring(lastIndex, match.Index - lastIndex));
				pieces.Add(match.Value);
				lastIndex = match.Index + match.Length;
			}

			// Text with no dot run comes back as a single piece equal to the whole text.
			pieces.Add(text.Substring(lastIndex));
			return pieces;
		}
	}
}
