using Lornetec.Docx.Model.Runners;
namespace Lornetec.Docx.Compare.LayoutAgnostic.Runners;

using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

/// <summary>Realises a <see cref="RunnerPlan"/> on the output document: re-points each section's
/// references, appends the planned inserts to their target parts, and deletes the header/footer
/// parts that no section references any more.</summary>
internal sealed class RunnerPlacer(
    DocxDocument output,
    RunnerProjection projection,
    IReadOnlyList<XName> runnerKinds)
{
    public void Place(RunnerPlan plan, IReadOnlyList<Section> structureSections)
    {
        foreach (var section in plan.Sections)
        {
            RepointSection(section, structureSections);
        }

        foreach (var insert in plan.Inserts)
        {
            // A null part means the target section has no part of that kind and type, so the
            // insert is dropped.
            var part = projection.TargetPart(structureSections, insert.TargetSection, insert.Kind, insert.Type);
            if (part is not null)
            {
                projection.AppendInsert(part, insert.ContentId);
            }
        }

        // Runs after repointing so that orphan detection sees the final references of every
        // section.
        CancelOrphanedParts(structureSections);
    }

    /// <summary>Deletes the header/footer parts of the main document part that are no longer
    /// referenced by any section of the output document.</summary>
    private void CancelOrphanedParts(IReadOnlyList<Section> structureSections)
    {
        // Only parts reachable from some section's references are kept; ids that resolve to no
        // part are skipped.
        var kept = RunnerSectionModel.PartKinds(RunnerSectionModel.Sections(output)).Keys
            .Select(id => output.MainDocxPart.TryGetPartById(id, out var part) ? part : null).WhereNotNull().ToHashSet();

        // Materialised before deleting, since deleting parts while enumerating the live
        // collections would modify them.
        var orphans = Enumerable.Concat(output.MainDocxPart.HeaderParts, output.MainDocxPart.FooterParts)
            .Where(part => !kept.Contains(part)).ToList();
        foreach (var part in orphans)
        {
            output.MainDocxPart.DeleteRelatedPart(part);
        }
    }

    /// <summary>Re-points one section's references per its plan.</summary>
    private void RepointSection(SectionRunnerPlan section, IReadOnlyList<Section> structureSections)
    {
        var governing = structureSections[section.Section].SectPr;
        if (governing is null)
        {
            return;
        }

        var defaults = section.DefaultRanges;
        // With zero or one range the governing sectPr is the only host, so no breaks are injected;
        // with N ranges hosts[i] belongs to range i.
        var hosts = defaults.Count <= 1
            ? [governing]
            : InjectRanges(defaults, governing);
        for (var i = 0; i < defaults.Count; i++)
        {
            foreach (var (kind, id) in defaults[i].Parts)
            {
                RunnerSectionModel.SetReference(hosts[i], kind, RunnerSectionModel.DefaultType, id);
            }
        }

        // When TitlePg is false, first references already on the sectPr are left untouched here.
        if (section.TitlePg)
        {
            foreach (var (kind, id) in section.FirstParts)
            {
                RunnerSectionModel.SetReference(hosts[0], kind, RunnerSectionModel.FirstType, id);
            }

            // Only the first range's sectPr declares the first-page variant; later ranges carry
            // no `first` reference and no title page.
            foreach (var host in hosts.Skip(1))
            {
                foreach (var kind in runnerKinds)
                {
                    RunnerSectionModel.StripReference(host, kind, RunnerSectionModel.FirstType);
                }

                RunnerSectionModel.RemoveTitlePg(host);
            }
        }

        foreach (var (kind, id) in section.EvenParts)
        {
            // Even references go on the governing sectPr even when the section is split into
            // ranges.
            RunnerSectionModel.SetReference(governing, kind, (string)RunnerType.Even, id);
        }
    }

    /// <summary>Splits a section's body at its internal range changes: the last range keeps the
    /// governing sectPr, and each earlier range gets a clone attached as a break to the last
    /// body-level host of that range. Clones drop the page-number start value.</summary>
    private static List<XElement> InjectRanges(
        IReadOnlyList<PlannedRange> ranges,
        XElement governingSectPr)
    {
        var parts = new List<XElement>();
        for (var i = 0; i < ranges.Count - 1; i++)
        {
            // The break attaches after the last host of the range that resolves to a body-level
            // element; a range with none fails the assertion.
            var host = ranges[i].Hosts
                .Select(RunnerRedliner.BodyLevelHost)
                .Where(resolved => resolved is not null)
                .Last()
                .AssertNotNull();
            var clone = SectionBreakRelocator.CloneSectPr(governingSectPr);
            // A start value on a clone would restart page numbering at each range break.
            clone.Element(XNames.W.pgNumType)?.Attributes(XNames.W.start).ToArray().Remove();
            SectionBreakRelocator.AttachBreak(host, clone);
            parts.Add(clone);
        }

        // The governing sectPr stays last, so it ends the final range and keeps the section's
        // original break type.
        parts.Add(governingSectPr);

        // Every part after the first continues on the page of its predecessor.
        foreach (var part in parts.Skip(1))
        {
            SectionBreakRelocator.SetContinuous(part);
        }

        return parts;
    }
}
