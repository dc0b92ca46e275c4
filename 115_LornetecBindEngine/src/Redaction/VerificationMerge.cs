using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Redaction;

/// <summary>
/// Check reports → answer: failures listed, the Check-by-eye tally, the tick, marks removed;
/// warnings kept apart; assembly findings become failures for the bundle.
/// </summary>
internal static class VerificationMerge
{
	/// <summary>The machine's ruling. <paramref name="fields"/> null ⇒ <see cref="FieldTerms.None"/>.</summary>
	public static VerificationDto Merge(
		IReadOnlyList<(string EntryId, string DocumentTitle)> entries,
		IReadOnlyList<DocumentVerification> documents, string bundleTitle,
		IReadOnlyList<CheckFinding> assembly, FieldTerms? fields = null)
	{
		fields ??= FieldTerms.None;
		var failures = new List<VerificationFailureDto>();
		var warnings = new List<VerificationWarningDto>();
		var entryStatuses = new List<VerificationDocumentDto>();

		// An entry whose document never entered the report is incomplete, and the failure rows,
		// the per-document statuses AND the tick all say so.
		var checkedIds = documents.Select(d => d.EntryId).ToHashSet(StringComparer.Ordinal);
		foreach (var (id, title) in entries.Where(e => !checkedIds.Contains(e.EntryId)))
		{
			// Page 0 marks a row for the whole entry, since real pages are numbered from 1.
			failures.Add(new VerificationFailureDto { DocumentTitle = title, Page = 0, ReasonKey = "incomplete" });
			entryStatuses.Add(new VerificationDocumentDto
			{
				EntryId = id, DocumentTitle = title, MarksRemoved = 0,
				Status = VerificationDocumentStatus.Failed
			});
		}

		foreach (var doc in documents)
		{
			// Redaction warnings from the parts checked at this entry's current request.
			warnings.AddRange(Warnings(doc));

			// Failures from every finding of those parts; a part that ran every check covers its pages.
			var pageFailures = new List<VerificationFailureDto>();
			// With a PageCount of zero, no page can be incomplete.
			var coveredPages = new HashSet<int>();
			// Parts checked at a different request hash are skipped for both findings and
			// coverage, so a page covered only by such parts counts as incomplete.
			foreach (var part in doc.Parts.Where(p => p.RequestHash == doc.RequestHash))
			{
				pageFailures.AddRange(part.Results.SelectMany(r => r.Findings).Select(f => Failure(doc.DocumentTitle, f)));
				// A part covers its pages only if it has a result for every id in CheckIds. A
				// partial part still adds its findings but leaves its pages uncovered, so they
				// fail as incomplete.
				if (VerificationPart.CheckIds.All(id => part.Results.Any(r => r.CheckId == id)))
					coveredPages.UnionWith(part.Pages.Pages());
			}
			// A page no complete part covered is incomplete.
			pageFailures.AddRange(Enumerable.Range(1, doc.PageCount).Where(p => !coveredPages.Contains(p)).Select(p => new VerificationFailureDto { DocumentTitle = doc.DocumentTitle, Page = p, ReasonKey = "incomplete" }));
			failures.AddRange(pageFailures);

			// Precedence is Failed, then NeedsAttention, then Verified. Assembly findings never
			// change a document's status, only the bundle's.
			entryStatuses.Add(new VerificationDocumentDto
			{
				EntryId = doc.EntryId, DocumentTitle = doc.DocumentTitle, MarksRemoved = doc.MarksRemoved,
				Status = pageFailures.Count > 0 ? VerificationDocumentStatus.Failed
						: doc.CheckByEye.Count > 0 ? VerificationDocumentStatus.NeedsAttention
						: VerificationDocumentStatus.Verified
			});
		}
		// "termInOutput" findings are held back here so they are grouped per term below instead of
		// giving one row per finding.
		failures.AddRange(assembly.Where(f => f.Kind != "termInOutput").Select(f => Failure(bundleTitle, f)));
		// Terms found in an output fail unless the field terms cover them.
		failures.AddRange(EofFailures(bundleTitle, assembly.Where(f => f.Kind == "termInOutput" && !(fields ?? FieldTerms.None).Covers(f))));

		// Any failure row fails the bundle, including incomplete pages and assembly rows.
		// Check-by-eye pages alone never do.
		var verification = new VerificationDto
		{
			Status = failures.Count > 0 ? VerificationStatus.Failed : VerificationStatus.Verified,
			MarksRemoved = documents.Sum(d => d.MarksRemoved)
		};
		var checkByEye = new List<VerificationCheckByEyeDto>();
		checkByEye.AddRange(documents.SelectMany(d => d.CheckByEye.Select(p => new VerificationCheckByEyeDto { DocumentTitle = d.DocumentTitle, Page = p })));
		verification.CheckByEye = new ImmutableValues<VerificationCheckByEyeDto>(checkByEye);
		verification.Failures = failures;
		var documents1 = new List<VerificationDocumentDto>();
		// Statuses follow the order of `entries`. Missing-entry rows were added before checked
		// ones, so this restores that order. An id not in `entries` ranks last via int.MaxValue,
		// and OrderBy's stable sort keeps ties in insertion order.
		documents1.AddRange(entryStatuses.OrderBy(r => entries.Select(e => e.EntryId).ToList().IndexOf(r.EntryId) is var i && i < 0 ? int.MaxValue : i));
		verification.Documents = new ImmutableValues<VerificationDocumentDto>(documents1);
		// No warnings gives null rather than an empty list.
		verification.Warnings = warnings.Count > 0 ? warnings : null;
		return verification;
	}

	/// <summary>
	/// Verification switched off: marks removed, check-by-eye pages and warnings are still
	/// reported; refused findings fail the set, otherwise the answer is "not verified".
	/// </summary>
	public static VerificationDto Off(IReadOnlyList<DocumentVerification> documents, string bundleTitle,
		IReadOnlyList<CheckFinding> refused) => new()
	{
		Status = refused.Count > 0 ? VerificationStatus.Failed : VerificationStatus.NotVerified,
		MarksRemoved = documents.Sum(d => d.MarksRemoved),
		CheckByEye = new ImmutableValues<VerificationCheckByEyeDto>([.. documents.SelectMany(d => d.CheckByEye.Select(p => new VerificationCheckByEyeDto { DocumentTitle = d.DocumentTitle, Page = p }))]),
		Failures = new ImmutableValues<VerificationFailureDto>([.. refused.Select(f => Failure(bundleTitle, f))]),
		Warnings = documents.SelectMany(Warnings).ToList() is { Count: > 0 } r ? r : null
	};

	/// <summary>A failure row for a finding, at the finding's page.</summary>
	private static VerificationFailureDto Failure(string title, CheckFinding f) => new()
	{
		DocumentTitle = title, Page = f.Page, ReasonKey = f.Kind,
		Params = ParamsFor(f)
	};

	/// <summary>A "term" finding whose Detail ends in a quoted term names that term, and where
	/// it sits when known.</summary>
	private static Dictionary<string, string>? ParamsFor(CheckFinding f)
	{
		// Detail must hold a quote and end with one. For `found "abc"`, i is the first quote and
		// d[i..] is `"abc"`.
		if (f.Kind != "term" || f.Detail is not { } d
			|| !(d.IndexOf('"', StringComparison.Ordinal) is var i and >= 0 && d.EndsWith('"')))
			return null;
		var parameters = new Dictionary<string, string> { ["term"] = FieldTerms.TermOf(d[i..]) };
		if (f.Within is { } w) parameters["within"] = w;
		return parameters;
	}

	/// <summary>Warnings of the parts checked at the document's current request, one per page
	/// and kind, with the places found.</summary>
	private static IEnumerable<VerificationWarningDto> Warnings(DocumentVerification doc) => doc.Parts.Where(p => p.RequestHash == doc.RequestHash).SelectMany(p => p.Results.SelectMany(r => r.Warnings)).GroupBy(w => (w.Page, w.Kind)).Select(g =>
	{
		// Every kind other than "improper" maps to ImproperUnchecked.
		var w = new VerificationWarningDto
		{
			EntryId = doc.EntryId, SourceVersion = doc.Version, DocumentTitle = doc.DocumentTitle, Page = g.Key.Page,
			ReasonKey = g.Key.Kind == "improper" ? VerificationWarningReasonKey.ImproperRedaction : VerificationWarningReasonKey.ImproperUnchecked
		};
		// Findings without a location add no rectangle. A group with none reports null rather than
		// an empty list.
		var rects = g.Where(f => f.Where is not null).Select(f => FindRunner.RectOf(f.Where!.Value)).ToList();
		w.Rects = rects is { Count: > 0 } ? rects : null;
		return w;
	});

	public static ValidationIssueDto AsIssue(VerificationWarningDto w) => new()
	{
		Severity = ValidationIssueSeverity.WarningBlocking,
		Key = w.ReasonKey == VerificationWarningReasonKey.ImproperRedaction ? "improperRedaction" : "improperUnchecked",
		EntryId = w.EntryId,
		Params = w.SourceVersion is { } v
			? new Dictionary<string, object> { ["title"] = w.DocumentTitle, ["page"] = w.Page, ["version"] = v }
			: new Dictionary<string, object> { ["title"] = w.DocumentTitle, ["page"] = w.Page }
	};

	/// <summary>
	/// Terms found in an output as failures for the bundle, one per term: the first page that
	/// holds it, and where it was found (request fields first, output metadata as "properties").
	/// </summary>
	private static IEnumerable<VerificationFailureDto> EofFailures(string title, IEnumerable<CheckFinding> findings) => findings
		.Select(f => (f.Page, Field: FieldTerms.Parse(f.Detail)))
		.GroupBy(f => f.Field.Item2, StringComparer.Ordinal)
		.Select(g => new VerificationFailureDto { DocumentTitle = title, ReasonKey = "termInOutput",
			Page = g.Where(f => f.Page > 0).Select(f => f.Page).DefaultIfEmpty(0).Min(),
			Params = new Dictionary<string, string>
			{
				["term"] = FieldTerms.TermOf(g.Key),
				["where"] = g.Select(f => f.Field.Item1).OrderBy(s => s.StartsWith("request/", StringComparison.Ordinal) ? 0 : 1).First() switch
				{
					var r when r.StartsWith("request/", StringComparison.Ordinal) => r["request/".Length..],
					var r when r.StartsWith("info/", StringComparison.Ordinal) => "properties",
					var r => r
				}
			}
		});
}
