using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>
/// Read views over a <see cref="ViewMatter"/>: the marks on a page, a page's text, the marks in a document,
/// the hit queue, the decision groups and a mark's trail.
/// </summary>
internal static class MarkViews
{
	private static readonly DecisionGroupType[] GroupTypeOrder;

	/// <summary>OCR confidence below which a hit counts as low-confidence.</summary>
	private const double LowConfidence = 0.7;

	private static LibraryDocument Doc(ViewMatter m, string documentId)
	{
		var c = m.Doc(documentId);
		if (c is not null)
		{
			return c;
		}
		// An unknown document id is reported as notFound, carrying the id.
		throw new BindQueryException("notFound", new Dictionary<string, object> { ["documentId"] = documentId });
	}

	/// <summary>
	/// Marks drawable on one page, with their geometry and the bundle-view overlay (<c>appliedInBundle</c>).
	/// <paramref name="generate"/> supplies the prepared sources the page geometry is read from.
	/// </summary>
	public static PageMarksDto PageMarks(ViewMatter m, PageMarksRequest r, Task<GenerateOptions> generate = null)
	{
		var doc = Doc(m, r.DocumentId);
		// Without a bundle id, AppliedInBundle stays null for every mark.
		var bundle = r.BundleId is null ? null : m.Bundle(r.BundleId);
		var geometry = Geometry(m, r, doc, generate);

		var result = new PageMarksDto
		{
			DocumentId = r.DocumentId,
			SourceVersion = r.SourceVersion,
			Page = r.Page,
			Geometry = geometry
		};

		// Current by default; `asOf` names an audit whose final supplies the marks.
		IEnumerable<(Mark Mark, ViewOp Op, IReadOnlyList<PdfRect> Rects)> marks;
		if (r.AsOf is { } view)
		{
			marks = Audit(m, view, r.DocumentId, r.SourceVersion);
		}
		else
		{
			marks = m.LiveMarks().Select(x => (x.Item1, x.Item2, m.RectsOf(x.Item1, x.Item2)));
		}

		result.Marks = marks
			.Where(x => x.Mark.DocumentId == r.DocumentId && x.Mark.SourceVersion == r.SourceVersion &&
			            ViewMatter.PageOf(x.Mark, x.Op) == r.Page).Select(x =>
			{
				var (set, reason) = m.MarkValues(x.Mark);
				return new PageMarkDto
				{
					OperationId = x.Op.Id, MarkId = x.Mark.Id, Kind = x.Mark.Kind,
					Anchor = x.Mark.Anchor ?? MarkAnchor.Text,
					// An image redaction covers its placed image, a page redaction the visible page.
					Rects = RedactionRectImage(geometry, x.Op) ?? RedactionRect(geometry, x.Op) ?? x.Rects,
					State = m.State(x.Op) == OperationState.Pending ? PageMarkState.Pending : PageMarkState.Decided,
					RedactionSetId = set, ReasonCode = reason, Carried = ViewMatter.CarriedOf(x.Op),
					AppliedInBundle = bundle is not null ? (bool?)m.AppliesSet(bundle.AudienceId, set) : null,
					Object = x.Mark.Object,
					ImageRef = x.Op.Kind == "redactImage" ? x.Op.PayloadString("imageRef") : null,
					DecisionGroup = DecisionGroupOf(x.Mark, x.Op)
				};
			}).ToList();
		return result;
	}

	/// <summary>
	/// The marks of one document version as the named audit's final holds them; empty when the audit has no final.
	/// </summary>
	private static IEnumerable<(Mark Mark, ViewOp Op, IReadOnlyList<PdfRect> Rects)> Audit(
		ViewMatter m, AuditTargetDto view, string documentId, int sourceVersion)
	{
		var final = AuditView.Frozen(m, view);
		if (final is null)
		{
			return [];
		}

		// Marks without a creating op, and marks the final does not hold, are left out.
		return m.Marks.Where(x => x.DocumentId == documentId && x.SourceVersion == sourceVersion)
			.Select(x => (Mark: x, Op: m.Creating(x)))
			.Select(x => (x.Mark, x.Op, Final: x.Op is null ? null : m.MarkAtFinal(x.Mark, x.Op, final))).Where(x => x.Final is not null)
			.Select(x => (x.Mark, x.Op, x.Final.Value.Item2));
	}

	/// <summary>
	/// The page geometry a <see cref="PageMarks"/> read serves: its media box, crop box, rotation (including executed
	/// rotate ops) and placed images. A default A4 page when no generation is given; null when the page is not prepared.
	/// </summary>
	private static PageGeometryDto Geometry(ViewMatter m, PageMarksRequest r, LibraryDocument doc, Task<GenerateOptions> generate)
	{
		// Rotations add up over executed page-scope rotate ops, reduced modulo 360 at each step.
		// An op with no version or page counts as version 1, page 1. For example, 270 and 180 give
		// (270 + 180) % 360 = 90.
		var degrees = m.Ops.Where(x => x.DocumentId == r.DocumentId && x.SourceVersion.GetValueOrDefault(1) == r.SourceVersion &&
		                               x.Page.GetValueOrDefault(1) == r.Page && x.Scope == OperationScope.Page &&
		                               x.Kind == "rotate" && m.State(x) == OperationState.Executed)
			.Aggregate(0, (sum, o) => (sum + (int)o.Payload["degrees"]) % 360);
		if (generate is null)
		{
			// Without a generation the page is an A4 page in points, 595 by 842, carrying only the
			// summed rotation.
			var box = new PdfRect {X = 0, Y = 0, W = 595, H = 842};
			return new PageGeometryDto {MediaBox = box, CropBox = box, Rotation = degrees};
		}

		// A generation still running or faulted is not awaited, and its page then has no geometry.
		PreparedSource source = generate.IsCompletedSuccessfully ? generate.Result.Sources.Find(doc, r.SourceVersion) : null;
		var page = source?.Text?.Pages.FirstOrDefault(p => p.Page == r.Page);
		if (page is null || page.MediaBox is not { } media || page.CropBox is not { } crop)
		{
			return null;
		}

		return new PageGeometryDto
		{
			MediaBox = Rect(media), CropBox = Rect(crop), Rotation = ((page.Rotation + degrees) % 360 + 360) % 360, Sha256 = source.Hash,
			Images = Images(source, r.Page)
		};
	}

	/// <summary>The images placed on one page, each with its object hash and rect; null when none are known.</summary>
	private static List<PageGeometryImageDto> Images(PreparedSource prepared, int page)
	{
		// Images are known only for inventory targets whose images on this page were read. No
		// images at all also gives null.
		if (Jobs.GenerateOptions.TargetsOf(prepared) is not InventoryMarkTargets || prepared.Inventory is not { } inventory ||
		    inventory.ImagesUnread.Contains(page))
		{
			return null;
		}

		var images = inventory.Images.Where(i => i.Page == page).ToList();
		return images.Count == 0 ? null : images.Select(i => new PageGeometryImageDto {ImageRef = i.ObjectHash, Rect = FindRunner.RectOf(i.Placement)}).ToList();
	}

	/// <summary>
	/// The rect a page redaction covers: the intersection of media and crop box, else the media box.
	/// Null for any other op or while the geometry is unknown.
	/// </summary>
	private static List<PdfRect> RedactionRect(PageGeometryDto geometry, ViewOp op)
	{
		if (op.Kind != "redactPage" || geometry is null)
		{
			return null;
		}

		var media = geometry.MediaBox;
		var crop = geometry.CropBox;
		var x = Math.Max(media.X, crop.X);
		var y = Math.Max(media.Y, crop.Y);
		var right = Math.Min(media.X + media.W, crop.X + crop.W);
		var top = Math.Min(media.Y + media.H, crop.Y + crop.H);
		// When the boxes do not overlap, the whole media box is used. For example, media
		// 0,0,595,842 and crop 20,30,500,700 give x 20, y 30, right min(595, 520) = 520, top
		// min(842, 730) = 730, so the rect is 20,30,500,700.
		return [right <= x || top <= y ? media : new PdfRect {X = x, Y = y, W = right - x, H = top - y}];
	}

	/// <summary>
	/// The rects of the placed images an image redaction names. Null for any other op, or when the image is not on the page.
	/// </summary>
	private static List<PdfRect> RedactionRectImage(PageGeometryDto geometry, ViewOp op)
	{
		if (op.Kind != "redactImage")
		{
			return null;
		}

		var rects = geometry?.Images?.Where(i => i.ImageRef == op.PayloadString("imageRef")).Select(i => i.Rect).ToList();
		return rects is { Count: > 0 } ? rects : null;
	}

	/// <summary>The text of one page, word by word with rects and OCR confidence; an empty A4 page when it is not prepared.</summary>
	public static PageTextDto PageText(ViewMatter m, PageTextRequest r, Task<GenerateOptions> generate = null)
	{
		var doc = Doc(m, r.DocumentId);
		var source = generate is not null && generate.IsCompletedSuccessfully ? generate.Result.Sources.Find(doc, r.SourceVersion) : null;
		var page = source?.Text?.Pages.FirstOrDefault(p => p.Page == r.Page);
		if (page is null)
		{
			return new PageTextDto
			{
				DocumentId = r.DocumentId, SourceVersion = r.SourceVersion, Page = r.Page,
				Size = new PageTextSizeDto {W = 595, H = 842}, Rotation = 0, Text = PageTextText.None, Words = []
			};
		}

		var words = MarkGeometry.Words(page).Select(w => new PageTextWordDto
		{
			Text = w.Item1,
			Rects = [.. w.Item3.Select(FindRunner.RectOf)],
			Confidence = page.Origin == TextOrigin.Ocr ? HitGeometry.Confidence(page, w.Item2) : null
		}).ToList();

		return new PageTextDto
		{
			DocumentId = r.DocumentId, SourceVersion = r.SourceVersion, Page = r.Page,
			Size = new PageTextSizeDto {W = page.Size.Width, H = page.Size.Height},
			Rotation = page.Rotation,
			Text = page.Origin switch
			{
				TextOrigin.Native => PageTextText.Native,
				TextOrigin.Ocr => PageTextText.Ocr,
				_ => PageTextText.None
			},
			Class = page.Class switch
			{
				PageClass.Text => PageTextClass.Text,
				PageClass.Mixed => PageTextClass.Mixed,
				PageClass.Image => PageTextClass.Image,
				PageClass.Blank => PageTextClass.Blank,
				_ => null
			},
			Confidence = page.Confidence,
			Words = words
		};
	}

	/// <summary>Live marks of one document version, with the bundles that draw the document.</summary>
	public static DocumentMarksDto DocumentMarks(ViewMatter m, DocumentMarksRequest r, Func<string, string> label = null)
	{
		var doc = Doc(m, r.DocumentId);

		// The bundles that draw this document at all: an entry of that document puts it inside.
		var bundles = m.Bundles.Where(b => b.Entries.Any(e => e.DocumentId == r.DocumentId)).ToList();

		var result = new DocumentMarksDto { DocumentId = r.DocumentId, SourceVersion = r.SourceVersion, DocumentTitle = doc.Title };
		result.Bundles = bundles.Select(b => new DocumentMarksBundleDto {BundleId = b.Id, Name = b.Name}).ToList();
		result.Marks = m.LiveMarks().Where(x => x.Item1.DocumentId == r.DocumentId && x.Item1.SourceVersion == r.SourceVersion)
			.Select(x =>
			{
				var md = m.MarkValues(x.Item1);
				// The caller's label function takes the place of the built-in labels. An empty
				// criterion gets no label.
				var groupLabel = x.Item1.Criterion is { Length: > 0 } criterion ? (label ?? BuiltIns.CriterionLabel)(criterion) : null;
				return new DocumentMarksMarkDto
				{
					OperationId = x.Item2.Id, MarkId = x.Item1.Id,
					Page = ViewMatter.PageOf(x.Item1, x.Item2).GetValueOrDefault(1),
					State = m.State(x.Item2) == OperationState.Pending ? PageMarkState.Pending : PageMarkState.Decided,
					Origin = x.Item1.Origin, ReasonCode = md.Item2, RedactionSetId = md.Item1, CriterionLabel = groupLabel,
					ReasonName = BuiltIns.ReasonName(md.Item2),
					RedactionSetName = m.SetName(m.SetOf(md.Item1)),
					// The appliedInBundle overlay: the bundles whose audience this mark's set applies to.
					AppliedInBundleIds = bundles.Where(b => m.AppliesSet(b.AudienceId, md.Item1)).Select(b => b.Id).ToList(),
					Carried = ViewMatter.CarriedOf(x.Item2)
				};
			}).ToList();
		// Null rather than false when not rederiving. Kept and Previous likewise become null at
		// zero.
		result.Rederiving = m.Rederiving(r.DocumentId, r.SourceVersion) ? true : null;
		// Carried redactions of this document version.
		var kept = m.Ops.Count(o => o.IsRedaction && m.State(o) == OperationState.Applied && ViewMatter.CarriedOf(o) is not null &&
		                            m.MarkOf(o.MarkId) is {} mm && mm.DocumentId == r.DocumentId &&
		                            mm.SourceVersion == r.SourceVersion);
		result.Kept = kept > 0 ? kept : null;
		return result;
	}

	/// <summary>
	/// A null version set places no limit on the reach.
	/// </summary>
	private static bool InReach(HashSet<string> versions, Mark mark) =>
		versions is null || versions.Contains(ViewMatter.VersionKey(mark.DocumentId, mark.SourceVersion));

	/// <summary>
	/// The hits in a reach, filtered, sorted and paged, with per-document counts, the find runs of the reach,
	/// the blocking count for a bundle and the counts of previous decisions.
	/// </summary>
	public static HitsPageDto Queue(ViewMatter m, HitsQueryDto q, Func<string, string> label = null)
	{
		var docs = m.DocumentsIn(q.Reach);
		// The index sets both the document order for sorting and which documents count as in
		// reach.
		var docIndex = new Dictionary<string, int>(StringComparer.Ordinal);
		for (var i = 0; i < docs.Count; i++)
		{
			docIndex[docs[i].Id] = i;
		}

		// A section reach is tied to its bundle, just as a bundle reach is.
		var bundle = q.Reach is ReachBundle { } rb ? m.Bundle(rb.BundleId)
			: q.Reach is ReachSection { } rs ? m.Bundle(rs.BundleId)
			: null;
		var reach = m.VersionsIn(q.Reach);
		var all = m.Marks.Select(mark => (mark, op: m.Creating(mark)))
			.Where(x => x.op is not null && docIndex.ContainsKey(x.mark.DocumentId) && InReach(reach, x.mark) &&
			            (string.IsNullOrEmpty(q.GroupId) || x.op.GroupId == q.GroupId))
			.Select(x => Hit(m, x.mark, x.op, bundle, q.AudienceId, label ?? BuiltIns.CriterionLabel)).ToList();
		var filter = q.Filter;
		// The decided set is built only when the Undecided filter is set. Otherwise it stays empty
		// and is never consulted.
		var decided = filter.Undecided.HasValue
			? m.Marks.Select(mark => m.Creating(mark)).OfType<ViewOp>().Where(ViewMatter.Decided).Select(o => o.Id).ToHashSet(StringComparer.Ordinal)
			: new HashSet<string>();
		// Without an explicit state filter only pending hits are listed.
		var states = filter.States ?? [OperationState.Pending];
		bool Matches(HitDto i) => (string.IsNullOrEmpty(filter.SetId) || i.RedactionSetId == filter.SetId) &&
		                          (string.IsNullOrEmpty(filter.PatternId) ||
		                           DecisionGroups.OfPattern(i.Criterion, i.Group?.Type, filter.PatternId)) &&
		                          (string.IsNullOrEmpty(filter.Term) ||
		                           DecisionGroups.OfTerm(i.Criterion, m.CoversOf(i.MarkId), filter.Term)) &&
		                          (filter.LowConfidence != true || (i.OcrConfidence ?? 1) < LowConfidence) &&
		                          (filter.Carried != true || i.Carried is not null) &&
		                          (string.IsNullOrEmpty(filter.DocumentId) || i.DocumentId == filter.DocumentId) &&
		                          (string.IsNullOrEmpty(filter.Text) || HitText.Key(i.Text ?? "") == HitText.Key(filter.Text)) &&
		                          (filter.Undecided != true || !decided.Contains(i.OperationId)) &&
		                          (filter.Undecided != false || i.State != OperationState.Pending || decided.Contains(i.OperationId)) &&
		                          (filter.Positions is null || filter.Positions.Contains(i.Position.GetValueOrDefault())) &&
		                          (string.IsNullOrEmpty(filter.Group) || GroupOf(i).Key == filter.Group);
		bool Selected(HitDto i) => states.Contains(i.State) && Matches(i) && (filter.Previous != true || i.Previous is not null);
		// Pending hits whose previous decision was the given one.
		int PreviousCount(PreviousDecision state) => all.Count(i => i.State == OperationState.Pending &&
		                                                            OperationEngine.Repeatable(i.Previous) is {State: var previous} && previous == state &&
		                                                            Matches(i));

		var hits = all.Where(Selected);
		// Ranks are built from all hits in reach, not only the filtered ones, so the term order
		// does not shift with the filter.
		var widths = WidthsOf(m, all);
		var sorted = (q.Sort switch
		{
			HitsQuerySort.Confidence => hits.OrderBy(i => i.OcrConfidence ?? 1.0),
			HitsQuerySort.Term => hits.OrderBy(i => widths.GetValueOrDefault(i.Criterion, widths.Count))
				.ThenBy(i => i.Criterion, StringComparer.Ordinal).ThenBy(i => docIndex.GetValueOrDefault(i.DocumentId))
				.ThenBy(i => i.Page),
			_ => hits.OrderBy(i => docIndex.GetValueOrDefault(i.DocumentId)).ThenBy(i => i.Page)
		}).ToList();
		// Counts cover every hit in reach regardless of filter. Total leaves out denied hits, and
		// documents with no hits are dropped.
		var docCounts = docs.Select(d => new HitsPageCountDto
		{
			DocumentId = d.Id, Pending = DistinctHits(all.Where(i => i.DocumentId == d.Id && i.State == OperationState.Pending)),
			Total = DistinctHits(all.Where(i => i.DocumentId == d.Id && i.State != OperationState.Denied))
		}).Where(c => c.Total > 0).ToList();
		// A null reach is taken as the whole library when matching find runs.
		var scope = q.Reach ?? new ReachLibrary();
		var runs = m.FindRuns().Where(run => m.ReachIncludes(run.Request.Reach, scope)).Reverse().ToList();

		// Pending ops that block the bundle for its audience.
		var blocked = bundle is null ? null : m.PendingInReach(bundle, q.AudienceId ?? bundle.AudienceId)
			.Select(o => o.Id).ToHashSet(StringComparer.Ordinal);
		// Paging follows sorting. Title hits are looked up only for the items on this page,
		// sharing one cache across them.
		var page = Paging.Page(sorted, q.Cursor, q.Limit, m.Revision);
		var previous = new HitsPagePreviousDto
		{
			Applied = PreviousCount(PreviousDecision.Applied), Discarded = PreviousCount(PreviousDecision.Discarded)
		};
		var titleHits = m.TitlesIn(q.Reach);
		var inTitles = new Dictionary<(string Text, bool WholeWord, bool MatchCase), IReadOnlyList<TitleHitDto>>();

		var result = new HitsPageDto
		{
			Items = [.. page.Items.Select(i => i with {InTitles = InTitles(m, i, titleHits, inTitles)})],
			Total = page.Total, Next = page.Next, Revision = page.Revision
		};
		result.Counts = docCounts;
		result.Runs = runs;
		// Blocking counts only pending hits in reach whose op blocks the bundle, each
		// multi-segment hit once.
		result.Blocking = blocked is not null
			? DistinctHits(all.Where(i => i.State == OperationState.Pending && blocked.Contains(i.OperationId)))
			: null;
		result.Previous = previous.Applied + previous.Discarded > 0 ? previous : null;
		return result;
	}

	/// <summary>
	/// One row per decision group (criterion and group type) of the marks in a reach, with its counts, a label,
	/// up to five samples and the bulk criteria that select its undecided marks.
	/// </summary>
	public static IReadOnlyList<DecisionGroupDto> Groups(ViewMatter m, DecisionGroupsQueryDto q, Func<string, string> label = null)
	{
		var docs = m.DocumentsIn(q.Reach);
		var docIndex = new Dictionary<string, int>(StringComparer.Ordinal);
		for (var i = 0; i < docs.Count; i++)
		{
			docIndex[docs[i].Id] = i;
		}

		var bundle = q.Reach is ReachBundle { } rb ? m.Bundle(rb.BundleId)
			: q.Reach is ReachSection { } rs ? m.Bundle(rs.BundleId)
			: null;
		var reach = m.VersionsIn(q.Reach);
		return m.Marks.Select(mark => (mark, op: m.Creating(mark)))
			.Where(x => x.op is not null && docIndex.ContainsKey(x.mark.DocumentId) && InReach(reach, x.mark) &&
			            m.State(x.op) != OperationState.Denied)
			.Select(x => (hit: Hit(m, x.mark, x.op, bundle, null, label ?? BuiltIns.CriterionLabel),
				pending: m.State(x.op) == OperationState.Pending && !ViewMatter.Decided(x.op)))
			.OrderBy(x => docIndex[x.hit.DocumentId]).ThenBy(x => x.hit.Page)
			.ToList()
			.GroupBy(x => GroupOf(x.hit))
			.Select((g, first) =>
			{
				var type = g.Key.Type;
				// A hit in several segments is one question.
				var questions = g.DistinctBy(x => x.hit.Segments?[0].OperationId ?? x.hit.OperationId).ToList();
				var pending = questions.Count(x => x.pending);
				var open = questions.Where(x => x.hit.State == OperationState.Pending).Select(x => x.hit).ToList();
				var sample = questions[0].hit;
				var group = new DecisionGroupDto
				{
					Key = g.Key.Key, Type = type,
					Label = type switch
					{
						DecisionGroupType.Method or DecisionGroupType.Variants => "",
						DecisionGroupType.Auto => sample.Criterion.Substring(1, sample.Criterion.Length - 2),
						_ => sample.Group?.Label ?? sample.Text ?? sample.Snippet
					},
					Total = questions.Count,
					Pending = pending,
					Open = open.Count,
					Documents = questions.Select(x => x.hit.DocumentId).Distinct(StringComparer.Ordinal).Count(),
					Samples = [.. SamplesOf(open).Select(i => new DecisionGroupSampleDto
					{
						OperationId = i.OperationId, DocumentId = i.DocumentId, Page = i.Page, Snippet = i.Snippet
					})],
					Criteria = new BulkCriteria
					{
						Group = g.Key.Key, Reach = q.Reach, Undecided = true
					}
				};
				return (First: first, Group: group);
			})
			.OrderBy(x => Array.IndexOf(GroupTypeOrder, x.Group.Type)).ThenBy(x => x.First)
			.Select(x => x.Group).ToList();
	}

	/// <summary>
	/// Up to five samples of a group: one hit per distinct text, preferring documents not yet sampled, then one hit
	/// from each further document, then the rest.
	/// </summary>
	private static IEnumerable<HitDto> SamplesOf(IReadOnlyList<HitDto> hits)
	{
		var list = new List<HitDto>();
		var documents = new HashSet<string>(StringComparer.Ordinal);
		foreach (var g in hits.GroupBy(i => HitText.Key(i.Text ?? ""), StringComparer.Ordinal))
		{
			// Each distinct text contributes one sample, taken from a document not sampled yet
			// where possible. For example, A(doc1,"x"), B(doc1,"x"), C(doc2,"y") and D(doc3,"x")
			// yield A, C, then D as the spread, then B.
			var first = g.FirstOrDefault(i => !documents.Contains(i.DocumentId)) ?? g.First();
			list.Add(first);
			documents.Add(first.DocumentId);
		}

		var rest = hits.Where(i => !list.Contains(i)).ToList();
		var spread = rest.Where(i => !documents.Contains(i.DocumentId)).DistinctBy(i => i.DocumentId).ToList();
		return list.Concat(spread).Concat(rest.Where(i => !spread.Contains(i))).Take(5);
	}

	private static string DecisionGroupOf(Mark mark, ViewOp op) => DecisionGroups.Of(op.Row.Origin, mark.Criterion, mark.Text, mark.Group).Item1;

	private static (string Key, DecisionGroupType Type) GroupOf(HitDto i) => DecisionGroups.Of(i.Origin == Origin.Manual ? "manual" : null, i.Criterion, i.Text, i.Group);

	/// <summary>The sort rank of each criterion of the find runs behind the hits: quoted terms first, then pattern ids.</summary>
	private static Dictionary<string, int> WidthsOf(ViewMatter m, IReadOnlyList<HitDto> hits)
	{
		var groups = hits.Select(i => i.GroupId).ToHashSet(StringComparer.Ordinal);
		var runs = m.FindRuns().Where(r => groups.Contains(r.GroupId)).ToList();
		var widths = new Dictionary<string, int>(StringComparer.Ordinal);
		foreach (var spelling in runs.SelectMany(r => r.Request.Terms.Concat(r.Request.MatterTerms).Select(t => $"\"{t}\""))
			         .Concat(runs.SelectMany(r => r.Request.PatternIds)))
		{
			// TryAdd keeps the first rank of a spelling repeated across runs. Quoted terms of all
			// runs are ranked before any pattern id.
			widths.TryAdd(spelling, widths.Count);
		}

		return widths;
	}

	/// <summary>The history of a mark: its creating op and every op that changed its set or reason, with the bundles
	/// that hide or show it and the finals it was applied in.</summary>
	public static MarkTrailDto Trail(ViewMatter m, string operationId)
	{
		var op = m.Op(operationId);
		var mark = op is not null ? m.MarkById(op.MarkId) : null;
		// Throws notFound both when the op is unknown and when its mark is missing.
		if (mark is null)
		{
			throw new BindQueryException("notFound", new Dictionary<string, object> {["operationId"] = operationId});
		}

		var changed = m.Ops.Where(o => o.Kind is "setReason" or "setRedactionSet" && o.PayloadString("markId") == mark.Id);
		var (hidden, shown) = m.BundlesShowing(mark, op, m.MarkValues(mark).Item1);
		var result = new MarkTrailDto {OperationId = operationId, MarkId = mark.Id, GroupId = op.GroupId};
		// Records are ordered by comparing their At strings ordinally.
		result.Records = [.. new[] {op}.Concat(changed)
			.SelectMany(o => o.History.Select(h => HistoryView.TrailRecord(h, o)))
			.OrderBy(x => x.At, StringComparer.Ordinal)];
		result.HiddenIn = hidden;
		result.ShownIn = shown;
		// A final counts where it applied the op, holds the mark's document version, and a labelled row
		// of its numbering places that document.
		result.Finals = [.. m.Bundles.SelectMany(b => b.Finals
			.Where(i => i.AppliedOperationIds.Contains(op.Id) &&
			            i.ContentHashes.ContainsKey($"{mark.DocumentId}@{mark.SourceVersion}") &&
			            m.FinalisedNumbering(b, i).Rows.Any(r =>
				            !string.IsNullOrEmpty(r.Label) && r.PageCount > 0 &&
				            b.Entries.FirstOrDefault(e => e.Id == r.EntryId)?.DocumentId == mark.DocumentId))
			.Select(i => new MarkTrailFinalDto {BundleId = b.Id, BundleName = b.Name, FinalNumber = i.Number}))];
		return result;
	}

	/// <summary>Title hits for a hit's criterion (a quoted term, else the hit's text), cached per search key.</summary>
	private static IReadOnlyList<TitleHitDto> InTitles(ViewMatter m, HitDto i, IReadOnlyList<TitleHitDto> all,
		Dictionary<(string Text, bool WholeWord, bool MatchCase), IReadOnlyList<TitleHitDto>> seen)
	{
		var raw = i.Criterion;
		// A criterion wrapped in double quotes is searched without them. Any other criterion
		// searches the hit's own text.
		var text = raw is { Length: >= 2 } && raw[0] == '"' && raw[^1] == '"' ? raw[1..^1] : i.Text;
		var req = m.FindRuns().FirstOrDefault(r => r.GroupId == i.GroupId)?.Request;
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}

		// Without a matching find run, the search is whole-word and case-insensitive. One title
		// search serves every hit with the same key.
		var key = (Text: text, WholeWord: req?.WholeWord ?? true, MatchCase: req?.MatchCase ?? false);
		if (!seen.TryGetValue(key, out var hit))
		{
			seen[key] = hit = TermFind.InTitles(all, key.Text, key.WholeWord, key.MatchCase);
		}

		return hit;
	}

	/// <summary>The number of distinct hits, a hit in several segments counted once.</summary>
	private static int DistinctHits(IEnumerable<HitDto> hits) =>
		hits.Select(i => i.Segments?[0].OperationId ?? i.OperationId).Distinct(StringComparer.Ordinal).Count();

	/// <summary>One mark as a hit: its decision state, set and reason, the bundles that hide or show it, its segments,
	/// and whether its set hides it from the reach bundle's audience tier.</summary>
	private static HitDto Hit(ViewMatter m, Mark mark, ViewOp op, ViewBundle reachBundle, string forAudience,
		Func<string, string> label)
	{
		var md = m.MarkValues(mark);
		// A mark with no set of its own falls back to the default redaction set.
		var set = md.Item1 ?? m.DefaultRedactionSetId;
		// The audience tier exists only for a bundle or section reach. The queried audience
		// overrides the bundle's own.
		var tier = reachBundle is not null ? m.TierOf(forAudience ?? reachBundle.AudienceId) : null;
		var notFor = tier is not null
			? m.Narrowed(m.SetOf(set)?.HiddenFrom ?? new HiddenFrom(), tier)
			: null;
		var (hidden, shown) = m.Consequence(mark, op, set);
		var info = m.InfoOf(mark.Id);
		var segments = m.SegmentsOf(op);
		return new HitDto
		{
			OperationId = op.Id, MarkId = mark.Id, GroupId = op.GroupId ?? op.Id, DocumentId = mark.DocumentId,
			SourceVersion = mark.SourceVersion, DocumentTitle = m.Doc(mark.DocumentId)?.Title ?? "",
			Carried = ViewMatter.CarriedOf(op), Previous = info?.Previous,
			Page = ViewMatter.PageOf(mark, op).GetValueOrDefault(1), Snippet = op.Summary,
			Criterion = mark.Criterion ?? "", CriterionLabel = mark.Criterion is {Length: > 0} raw ? label(raw) : "",
			Origin = ViewJson.Enum<Origin>(op.Row.Origin), State = m.State(op), RedactionSetId = set, RedactionSetName = m.SetDto(set).Name,
			ReasonCode = md.Item2, ReasonName = BuiltIns.ReasonName(md.Item2),
			OcrConfidence = info?.OcrConfidence, Position = mark.Position, Text = mark.Text, Group = mark.Group,
			DecisionGroup = DecisionGroupOf(mark, op),
			Segments = segments is {Count: > 1}
				? [.. segments.Select(o => new HitSegmentDto
				{
					OperationId = o.Id, MarkId = o.MarkId ?? "", Page = o.Page.GetValueOrDefault(1)
				})]
				: null,
			HiddenIn = hidden, ShownIn = shown,
			NotFor = tier is not null && notFor is not null
				? new HitNotForDto
				{
					AudienceId = tier, AudienceName = m.AudienceName(tier),
					Result = ViewMatter.HidesNobody(notFor) ? HitNotForResult.NotVisible : HitNotForResult.Default
				}
				: null
		};
	}

	/// <summary>A quad as a rect from its first to its third corner.</summary>
	internal static PdfRect Rect(Quad q) => new()
	{
		X = q.P0.X, Y = q.P0.Y, W = q.P2.X - q.P0.X, H = q.P2.Y - q.P0.Y
	};
}
