using Lornetec.Docx.Model.Runners;
namespace Lornetec.Docx.Compare.LayoutAgnostic.Runners
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Lornetec.Docx.Format;
	using Lornetec.Docx.Schema;
	using Lornetec.Utilities.NetStandard.Extensions;
	using Lornetec.Xml;

	// Planning and wiring for runner (header/footer) redlining. Emits the RunnerPlan the post-processor
	// applies afterwards; also produces the target-only (structure) runner copies.
	internal sealed class RunnerRedliner
	{
		private readonly RunnerProjection m_projection;
		private readonly RunnerPartCloner m_cloner;
		private readonly RunnerUnitStore m_structureStore;
		private readonly RunnerUnitStore m_contentStore;
		private readonly IReadOnlyList<XName> m_runnerKinds;

		// (structure part, content part) -> resolved part.
		private readonly Dictionary<(string StructurePartId, string? ContentPartId), string> m_chosen = new();
		// Structure parts already considered, so a shared part is cloned / marked only once.
		private readonly HashSet<string> m_considered = new(StringComparer.Ordinal);
		// (kind, text) of content parts already wired to a structure part.
		private readonly HashSet<(XName Kind, string Fingerprint)> m_wired = new();

		public RunnerRedliner(
			RunnerProjection projection,
			RunnerPartCloner cloner,
			RunnerUnitStore structureStore,
			RunnerUnitStore contentStore,
			IReadOnlyList<XName> runnerKinds)
		{
			m_projection = projection;
			m_cloner = cloner;
			m_structureStore = structureStore;
			m_contentStore = contentStore;
			m_runnerKinds = runnerKinds;
		}

		// Plans and wires the runner redlines; returns the RunnerPlan the post-processor applies.
		public RunnerPlan Build(
			ComparedParagraphSequence sequence,
			IReadOnlyList<Section> structureSections,
			IReadOnlyList<Section> contentSections,
			bool evenOdd)
		{
			List<(int ParagraphIndex, int ContentParagraph, XElement Paragraph)> groups =
				AnnotateGroups(sequence, structureSections, contentSections);
			// TryAdd keeps the first structure section seen for each content section, so a content
			// section spanning several structure sections attaches only under the earliest one in
			// sequence order.
			var sectionOfContent = new Dictionary<int, int>(); // content section -> structure (target) section
			foreach ((int ParagraphIndex, int ContentParagraph, XElement _) in groups)
				sectionOfContent.TryAdd(ContentParagraph, ParagraphIndex);

			var sections = new List<SectionRunnerPlan>();
			foreach (IGrouping<int, (int ParagraphIndex, int ContentParagraph, XElement Paragraph)> sGroup in groups.GroupBy(g => g.ParagraphIndex))
				sections.Add(PlanSection(sGroup.Key, sGroup.ToList(), structureSections, contentSections, evenOdd));

			IReadOnlyList<RunnerInsert> attachments = PlanAttachments(structureSections, contentSections, sectionOfContent, evenOdd);

			// Runs after the planning steps so it sees every part they considered and only touches
			// structure parts left unpaired.
			MarkUnpairedSectionBreakParts(structureSections, contentSections);
			return new RunnerPlan(sections, attachments);
		}

		private SectionRunnerPlan PlanSection(
			int s,
			IReadOnlyList<(int ParagraphIndex, int ContentParagraph, XElement Paragraph)> sGroups,
			IReadOnlyList<Section> structureSections,
			IReadOnlyList<Section> contentSections,
			bool evenOdd)
		{
			// With a title page and more than one content section, the first content section supplies the
			// first-page runners and is kept out of the ranges.
			bool titlePg = RunnerSectionModel.EffectiveTitlePg(structureSections, s);
			// Despite the name this is the lowest content section index in the group, which is
			// taken as the section that supplies the page-one runners.
			int last = sGroups.Min(g => g.ContentParagraph);
			int distinctRefs = sGroups.Select(g => g.ContentParagraph).Distinct().Count();
			// The lowest content section is dropped only when at least one other section remains,
			// so the range list is never left empty by the title-page rule.
			IReadOnlyList<(int ParagraphIndex, int ContentParagraph, XElement Paragraph)> effective =
				titlePg && distinctRefs > 1
					? sGroups.Where(g => g.ContentParagraph != last).ToList()
					: sGroups;
			IReadOnlyList<PlannedRange> ranges = PlanSectionRanges(s, effective, structureSections, contentSections, evenOdd);

			var firstPage = new Dictionary<XName, string>();
			if (titlePg)
			{
				// First-page runners rebind against the content's page-one reference.
				foreach (XName kind in m_runnerKinds)
				{
					string? first = RunnerSectionModel.EffectiveReference(structureSections, s, kind, RunnerSectionModel.FirstType);
					if (first != null)
						firstPage[kind] = Rebind(
							first,
							RunnerSectionModel.PageOneReference(contentSections, last, kind),
							kind);
				}
			}

			var evenPage = new Dictionary<XName, string>();
			if (evenOdd)
			{
				// Even-page runners rebind against the most common even reference of the content sections.
				foreach (XName kind in m_runnerKinds)
				{
					string? even = RunnerSectionModel.EffectiveReference(structureSections, s, kind, (string)RunnerType.Even);
					if (even != null)
					{
						string? contentEven = SectionRunnerFor(sGroups, contentSections, kind, (string)RunnerType.Even);
						evenPage[kind] = Rebind(even, contentEven, kind);
					}
				}
			}

			return new SectionRunnerPlan(s, titlePg, ranges, firstPage, evenPage);
		}

		// The section's ranges with their rebound default references per runner kind: one range per run of
		// content sections when each can be rebound on its own, otherwise one combined range.
		private IReadOnlyList<PlannedRange> PlanSectionRanges(
			int s,
			IReadOnlyList<(int ParagraphIndex, int ContentParagraph, XElement Paragraph)> rangeGroups,
			IReadOnlyList<Section> structureSections,
			IReadOnlyList<Section> contentSections,
			bool evenOdd)
		{
			// Adjacent paragraphs with the same content-side default references form one run; a run without
			// a body-level paragraph is merged into the run after it.
			var distinct = new List<(List<XElement> Paragraphs, string?[] Refs)>();
			foreach (var run in rangeGroups.Select(g => (Paragraph: g.Paragraph, Section: g.ContentParagraph, Refs: StructRefs(contentSections, g.ContentParagraph)))
					.GroupAdjacent((prev, next) => prev.Refs.SequenceEqual(next.Refs))
					.Select(run => (Paragraphs: run.Select(i => i.Paragraph).ToList(), run[0].Refs)))
			{
				distinct.Add(run);
			}

			// Walks backwards so each merge prepends into a run already settled; the final run is
			// never merged, since no run follows it to absorb it.
			for (int r = distinct.Count - 2; r >= 0; r--)
			{
				if (distinct[r].Paragraphs.All(h => BodyLevelHost(h) is null))
				{
					distinct[r + 1].Paragraphs.InsertRange(0, distinct[r].Paragraphs);
					distinct.RemoveAt(r);
				}
			}

			Dictionary<XName, string?> defaultStruct = m_runnerKinds.ToDictionary(
				kind => kind,
				kind => RunnerSectionModel.EffectiveReference(structureSections, s, kind, RunnerSectionModel.DefaultType));

			// Separate ranges need more than one run, no even/odd runners, a single-column
			// structure section, and for each kind either a rebindable default part or no run
			// referencing that kind. Any failure falls through to one combined range.
			if (distinct.Count > 1 && !evenOdd && !(structureSections[s].SectPr is { } sp && RunnerSectionModel.IsMultiColumn(sp)) &&
				Enumerable.Range(0, m_runnerKinds.Count).All(k => defaultStruct[m_runnerKinds[k]] is { } def
					? m_cloner.CanRebind(def)
					: !distinct.Any(r => r.Refs[k] != null)))
			{
				// Every default part can be rebound per run (or no run has a content reference for a kind the
				// structure lacks), so each run gets its own range.
				return distinct.Select(r => CombinedRange(r.Paragraphs, k => r.Refs[k], defaultStruct)).ToList();
			}

			// The combined range binds each kind to the content default reference used by most
			// paragraphs; ties go to the first reference seen, and a kind no paragraph references
			// gets null.
			string?[] contentAt = m_runnerKinds.Select(kind => SectionRunnerFor(rangeGroups, contentSections, kind, RunnerSectionModel.DefaultType)).ToArray();
			return new[] { CombinedRange(distinct.SelectMany(r => r.Paragraphs).ToList(), k => contentAt[k], defaultStruct) };
		}

		private PlannedRange CombinedRange(IReadOnlyList<XElement> paragraphs, Func<int, string?> contentAt, IReadOnlyDictionary<XName, string?> structRefs)
		{
			var refs = new Dictionary<XName, string>();
			for (int k = 0; k < m_runnerKinds.Count; k++)
			{
				string? structRef = structRefs[m_runnerKinds[k]];
				if (structRef != null)
					refs[m_runnerKinds[k]] = Rebind(structRef, contentAt(k), m_runnerKinds[k]);
			}

			return new PlannedRange(paragraphs, refs);
		}

		// Resolves a structure-side runner reference against a content reference, once per pair: a rebindable
		// part is cloned as that kind, then redlined against the content part, or marked structure-only when
		// there is no content reference.
		private string Rebind(string structRef, string? contentRef, XName kind)
		{
			// The cache key includes the content reference, so one structure part paired with two
			// different content parts is cloned and redlined twice, while a repeat pair reuses the
			// first result.
			if (m_chosen.TryGetValue((structRef, contentRef), out string? chosen))
				return chosen;

			bool clonable = m_cloner.CanRebind(structRef);
			// A part that cannot be cloned is changed in place, so it is redlined or marked only
			// on its first use; later pairs get it back unchanged.
			if (!clonable && m_considered.Contains(structRef))
			{
				// A part that cannot be cloned was already handled; later references keep it as it is.
				m_chosen[(structRef, contentRef)] = structRef;
				return structRef;
			}

			m_considered.Add(structRef);
			// The content part is now wired, so it needs no separate insert.
			if (contentRef != null)
				m_wired.Add((kind, m_contentStore.Text(contentRef)));

			string result = clonable ? m_cloner.ClonePart(structRef, kind) : structRef;
			if (contentRef != null)
				m_projection.Redline(result, contentRef);
			else
				m_projection.MarkStructureOnly(result);

			m_chosen[(structRef, contentRef)] = result;
			return result;
		}

		// Content runners not yet wired to a structure part become inserts under the structure section their
		// content section maps to (or the last section with a sectPr), once per section, kind and type, unless
		// that slot's structure part has already been considered.
		private IReadOnlyList<RunnerInsert> PlanAttachments(
			IReadOnlyList<Section> structureSections,
			IReadOnlyList<Section> contentSections,
			IReadOnlyDictionary<int, int> sectionOfContent,
			bool evenOdd)
		{
			int last = RunnerSectionModel.LastSectionWithSectPr(structureSections);
			var chosen = new HashSet<(int Section, XName Kind, string Type)>();
			var attachments = new List<RunnerInsert>();
			for (int s = 0; s < contentSections.Count; s++)
			{
				foreach (XName kind in m_runnerKinds)
				{
					foreach (string type in RunnerSectionModel.Types(RunnerSectionModel.EffectiveTitlePg(contentSections, s), evenOdd))
					{
						string? contentRef = RunnerSectionModel.EffectiveReference(contentSections, s, kind, type);
						// HashSet.Add returning false means this kind and text are already wired
						// or already attached, so each text yields at most one insert.
						if (contentRef == null || !m_wired.Add((kind, m_contentStore.Text(contentRef))))
							continue;

						// Content sections that matched no compared paragraph fall back to the
						// last structure section with a sectPr; a negative result means there is
						// none and the runner is dropped.
						int target = sectionOfContent.TryGetValue(s, out int structure) ? structure : last;
						if (target < 0)
							continue;

						string? structRef = RunnerSectionModel.EffectiveReference(structureSections, target, kind, type);
						// A slot whose structure part was already rebound or marked gets no
						// insert, and a slot takes at most one insert even when several content
						// sections map to it.
						if ((structRef == null || !m_considered.Contains(structRef)) && chosen.Add((target, kind, type)))
							attachments.Add(new(target, kind, type, contentRef));
					}
				}
			}

			return attachments;
		}

		// A structure runner part not yet considered is marked structure-only when it holds text and that
		// text does not mostly appear in any content runner part.
		private void MarkUnpairedSectionBreakParts(IReadOnlyList<Section> structureSections, IReadOnlyList<Section> contentSections)
		{
			List<HashSet<string>> contentParagraphs = [.. RunnerSectionModel.PartKinds(contentSections).Keys.Select(ContentParagraphs)];
			foreach ((string partId, XName kind) in RunnerSectionModel.PartKinds(structureSections))
			{
				// Parts of kinds outside m_runnerKinds, or already rebound, are left alone.
				if (!m_runnerKinds.Contains(kind) || m_considered.Contains(partId))
					continue;

				string keepText = m_structureStore.Text(partId);
				if (keepText.Trim().Length > 0 && !ContainsContent(keepText, contentParagraphs))
					m_projection.MarkStructureOnly(partId);
			}
		}

		private string?[] StructRefs(IReadOnlyList<Section> sections, int contentIndex)
			=> m_runnerKinds.Select(k => RunnerSectionModel.EffectiveReference(sections, contentIndex, k, RunnerSectionModel.DefaultType)).ToArray();

		private static string? SectionRunnerFor(IEnumerable<(int ParagraphIndex, int ContentParagraph, XElement Paragraph)> sGroups, IReadOnlyList<Section> contentSections, XName kind, string type)
			=> sGroups.Select(g => RunnerSectionModel.EffectiveReference(contentSections, g.ContentParagraph, kind, type))
				.Where(id => id != null).GroupBy(id => id!).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault();

		private static List<(int ParagraphIndex, int ContentParagraph, XElement Paragraph)> AnnotateGroups(
			ComparedParagraphSequence sequence,
			IReadOnlyList<Section> structureSections,
			IReadOnlyList<Section> contentSections)
		{
			Dictionary<XElement, int> structIndex = RunnerSectionModel.ParagraphSectionIndex(structureSections);
			Dictionary<XElement, int> contentIndex = RunnerSectionModel.ParagraphSectionIndex(contentSections);
			var groups = new List<(int ParagraphIndex, int ContentParagraph, XElement Paragraph)>();
			// Only groups with paragraphs on both sides can tie a structure section to a content
			// section; pure insertions and deletions are skipped.
			foreach (ParagraphGroup g in sequence.Groups.Where(g => g.Left.Count > 0 && g.Right.Count > 0))
			{
				int paragraphIndex = g.Left.Select(unit => RunnerSectionModel.IndexOf(unit, structIndex)).FirstOrDefault(i => i >= 0, -1);
				int contentParagraph = g.Right.Select(unit => RunnerSectionModel.IndexOf(unit, contentIndex)).FirstOrDefault(i => i >= 0, -1);
				// The last real source paragraph on the structure side represents the group in the
				// ranges.
				XElement? paragraph = g.Left.Where(unit => unit.Kind == OutOfLineKind.Body && unit.SourceParagraph != null).Select(u => u.SourceParagraph.AssertNotNull()).LastOrDefault();
				if (paragraphIndex >= 0 && contentParagraph >= 0 && paragraph != null)
					groups.Add((paragraphIndex, contentParagraph, paragraph));
			}

			return groups;
		}

		internal static XElement? BodyLevelHost(XElement paragraph)
			=> paragraph.AncestorsAndSelf().FirstOrDefault(node => node.Parent is { Name: var parent } && parent == XNames.W.body);

		// Whether at least half of the keep-text's words appear in one of the content parts.
		private static bool ContainsContent(string keepText, IReadOnlyList<HashSet<string>> contentParagraphs)
		{
			HashSet<string> needed = Lines(keepText);
			// Counts distinct lowercased words, so at least half means twice the hits reach the
			// total: 3 of 5 words found gives 6 >= 5 and counts as contained, 2 of 5 gives 4 < 5
			// and does not. Whitespace-only text yields an empty set and never counts as
			// contained.
			return needed.Count > 0 && contentParagraphs.Any(content => needed.Count(content.Contains) * 2 >= needed.Count);
		}

		private HashSet<string> ContentParagraphs(string partId)
			=> Lines(m_contentStore.Text(partId));

		private static HashSet<string> Lines(string text)
			=> text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Select(t => t.ToLowerInvariant()).ToHashSet();
	}
}
