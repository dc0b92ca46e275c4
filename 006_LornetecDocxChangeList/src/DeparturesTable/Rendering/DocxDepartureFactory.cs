using Lornetec.Docx.ChangeList.DeparturesTable.Extraction;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Redline;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering
{
	/// <summary>
	/// Builds <see cref="DocxDeparture"/> instances from extracted <see cref="DepartureEntry"/>
	/// values: renders each entry's section reference, departure text and review-notes comments
	/// through the redline formatter and attaches the page it was found on.
	/// </summary>
	public sealed class DocxDepartureFactory
	{
		private readonly DepartureContentRenderer _renderer;

		public DocxDepartureFactory(
			DepartureExtractionParameters parameters,
			DepartureExtractionContext context)
		{
			// This formatter is shared by every entry rendered through this factory, so all rows
			// follow the same redline settings.
			var formatter = new StyledRunContentFormatter(parameters.RedlineSettings);

			// The highest clause ID within each group of clauses that share a parent clause.
			var clausesWithChildren = (from clause in parameters.ClausesData.Clauses
					group clause by clause.ParentClauseId into clauseGroups
					select clauseGroups.Max(clause => clause.Id))
				.AsHashSet();

			_renderer = new DepartureContentRenderer(
				clausesById: context.ExtendedClauses.ToDictionary(clause => clause.Id),
				lastSubclauses: clausesWithChildren,
				runFormatter: formatter,
				tokensById: context.TokenInfosById.ToDictionary(kv => kv.Key, kv => kv.Value),
				fullClauseText: parameters.FullClauseText);
		}

		public DocxDeparture Build(DepartureEntry entry)
		{
			// The page comes from the entry itself and not from the rendered content.
			var content = _renderer.Render(entry);
			return new DocxDeparture(
				SectionReference: content.SectionReference,
				Paragraphs: content.Paragraphs,
				Comments: content.Comments,
				Page: entry.Page);
		}

		public List<DocxDeparture> Build(IEnumerable<DepartureEntry> entries)
		{
			// This is lazy, so each entry is rendered only when the coalescing loop enumerates it.
			var rendered = entries.Select(entry => new RenderedEntry(entry.IncludedClauseIds, Build(entry)));

			return coalesceCommentsAndDeduplicate(rendered);
		}

		/// <summary>
		/// Post-processes the per-entry rendered results so that:
		/// 1. Consecutive zero-paragraph entries (comment-only departures) have their comments
		///    merged into the nearest preceding entry that does produce text.
		/// 2. Entries whose included clause IDs are all already covered by a later entry are
		///    removed, preventing spurious duplicate rows.
		///
		/// Entries are processed in reverse order (last to first) so that:
		/// 1. Structural dedup operates on clause IDs directly.
		/// 2. Collected coverage reflects the final summary's coverage.
		/// </summary>
		private static List<DocxDeparture> coalesceCommentsAndDeduplicate(
			IEnumerable<RenderedEntry> rendered)
		{
			// Clause IDs already claimed by kept entries, counted from the end of the document.
			var coveredClauseIds = new HashSet<int>();
			var finalResults = new List<DocxDeparture>();

			// Buffer comment-only departures until we reach a departure with actual text.
			var pendingCommentOnly = new List<RenderedEntry>();

			// Working backwards lets a comment-only run reach the preceding entry with text, and
			// lets coverage be measured against later entries. The results are reversed again at
			// the end to restore document order.
			foreach (var entry in rendered.Reverse())
			{
				var departure = entry.Departure;

				// Zero-paragraph entry with comments: buffer the comments so they can be
				// merged into the nearest preceding departure that produces text.
				if (departure.Paragraphs.Count == 0 && departure.Comments.Count > 0)
				{
					// A comment-only entry with no paragraphs is held here until an earlier entry
					// with text is reached. An entry with neither paragraphs nor comments skips
					// this branch and goes through deduplication like any other.
					pendingCommentOnly.Add(entry);

					continue;
				}

				// This departure has actual text — merge any pending comments into it.
				if (pendingCommentOnly.Count > 0)
				{
					// The record is copied with the pending comments appended after its own.
					// Because pending entries were added in reverse order, their comments land in
					// reverse document order.
					departure = departure with
					{
						Comments = departure.Comments
							.Concat(pendingCommentOnly.SelectMany(pendingEntry => pendingEntry.Departure.Comments))
							.AsReadOnlyList(),
					};
					pendingCommentOnly.Clear();
				}

				// Deduplicate: only keep this departure if it covers at least one clause
				// ID not already covered by an earlier (later in document) departure. A
				// departure whose clauses are all already covered would produce a
				// duplicate summary row.
				if (!entry.IncludedClauseIds.IsSubsetOf(coveredClauseIds))
				{
					// Later entries are visited first, so an entry survives only if it adds a
					// clause ID no later entry already covers. With sets {1,2} then {2}, processed
					// as {2} then {1,2}, both are kept; with {2} then {1,2}, the earlier {2} is
					// dropped.
					coveredClauseIds.UnionWith(entry.IncludedClauseIds);
					finalResults.Add(departure);
				}
			}

			// Any comment-only departures remaining at the start of the pending list are
			// discarded — there is no preceding departure to merge them into.

			return finalResults.AsEnumerable().Reverse().ToList(); // restore document order
		}

		/// <summary>
		/// Helper record capturing each entry's inclusion set together with its rendered
		/// payload. Keeps coalescing/deduplication code free of tuple juggling.
		/// </summary>
		private sealed record RenderedEntry(
			ISet<int> IncludedClauseIds,
			DocxDeparture Departure);
	}
}
