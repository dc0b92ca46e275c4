/*
 * Works out which header or footer relationship id is actually in effect for each section of one
 * document. A section with no reference of a type inherits the nearest earlier section's. At
 * construction every sectPr in the main part becomes a RunnerReferenceSet in document order, keyed
 * by its uuid, and the evenAndOddHeaders setting is read once. Callers either pass a sectPr, or
 * pass null and rely on SetLastSection to have moved the cursor. First lookups record the ids they
 * return, so results depend on the order of calls.
 */
using System;
using System.Collections.Generic;
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.DataStructures;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Model.Runners;

namespace Lornetec.Docx.Compare.OtherOpenXmlParts.Runners;

/// <summary>
/// Holds the <see cref="RunnerReferenceSet"/> of every section of a document, in document order,
/// and resolves the header/footer reference that is effective for a section.
/// Also tracks the references already used for a title page.
/// </summary>
internal sealed class RunnerReferenceSetCollection {
    /// <summary>
    /// Linked dictionary keyed by sectPr uuid; Previous and Next walk the sections in document
    /// order.
    /// </summary>
    private readonly DictList<string, RunnerReferenceSet> _sectionReferenceSets;
    private readonly bool _evenAndOddHeaders;
    /// <summary>
    /// Cursor moved by SetLastSection; it stays null until the first non-null call, so a null
    /// lookup starts at Root.
    /// </summary>
    private IDictListNode<RunnerReferenceSet> _lastSectionReferenceSet;
    /// <summary>
    /// First-page ids already returned for a title page, used to stop a section that names the same
    /// id again.
    /// </summary>
    private readonly HashSet<string> _firstTitlePage;

    private RunnerReferenceSetCollection(IReadOnlyDocxDocument document, XName type)
    {
        _firstTitlePage = new HashSet<string>();
        // Both the settings part and its root may be absent; the null-conditional chain passes
        // null on instead of throwing.
        var evenAndOddNode = document.MainDocxPart.Settings?.XRoot?.Element(XNames.W.evenAndOddHeaders);
        _evenAndOddHeaders = Conversions.CtOnOffToBool(evenAndOddNode);

        // Descendants picks up every sectPr, both those inside paragraph properties and the
        // body-level one, in document order.
        _sectionReferenceSets = document.MainDocxPart.XRoot
            .Descendants(XNames.W.sectPr)
            .ToDictList(
                keySelector: UuidUtils.GetUuid,
                valueSelector: sectPr => RunnerReferenceSet.From(sectPr, type));
    }

    public static RunnerReferenceSetCollection From(IReadOnlyDocxDocument document, XName type)
    {
        return new RunnerReferenceSetCollection(document, type);
    }

    /// <param name="sectPr">The section properties; null means the section following the last one set, or the first section.</param>
    public EffectiveReference GetEffectiveReference(RunnerType type, IReadOnlyXElement sectPr)
    {
        // For sections A, B, C with the cursor on A, a null sectPr resolves to B. With the cursor
        // on C, Next is null, so the lookup goes back to Root, which is A.
        var startedAt = sectPr == null ? _lastSectionReferenceSet?.Next ?? _sectionReferenceSets.Root : _sectionReferenceSets[UuidUtils.GetUuid(sectPr)];

        return startedAt is not null ? FindEffectiveReferences(startedAt, type) : EffectiveReference.EmptyReference;
    }

    private EffectiveReference FindEffectiveReferences(IDictListNode<RunnerReferenceSet> startedAt, RunnerType type)
    {
        var (current, inherited) = FindIdWithType(startedAt, type);

        // Default is returned as found, even when no section declares one (null id).
        if (type == RunnerType.Default)
            return new EffectiveReference(current, inherited, false, type);
        if (type == RunnerType.First)
        {
            // With A (titlePg, own First r5) and then B (titlePg, own First r5): A returns r5 and
            // records it. B's own r5 is already recorded, so B falls back to Default. Had B no
            // First of its own, it would inherit r5 from A and keep it.
            if (IsFirstTitlePage(current, inherited, startedAt))
            {
                RegisterTitlePageUuid(current);
                return new EffectiveReference(current, inherited, false, type);
            }
            // Fallback results report RunnerType.Default, not the requested type.
            var (fallback, isInherited) = FindIdWithType(startedAt, RunnerType.Default);
            return new EffectiveReference(fallback, isInherited, true, RunnerType.Default);
        }
        if (type == RunnerType.Even)
        {
            // Even references are honoured only when the document settings enable
            // evenAndOddHeaders; otherwise Default is used.
            if (_evenAndOddHeaders) return new EffectiveReference(current, inherited, false, type);
            {
                var (fallback, isInherited) = FindIdWithType(startedAt, RunnerType.Default);
                return new EffectiveReference(fallback, isInherited, true, RunnerType.Default);
            }
        }
        throw new ArgumentOutOfRangeException(nameof(type), type, "unhandled RunnerType");
    }

    private bool IsFirstTitlePage(string reference, bool isInherited, IDictListNode<RunnerReferenceSet> startedAt)
    {
        // A section without titlePg never uses First. With titlePg, a null reference still counts,
        // which yields a null id with Fallback false.
        return startedAt.Value.HasTitlePg && (isInherited || reference == null || !_firstTitlePage.Contains(reference));
    }

    private void RegisterTitlePageUuid(string reference)
    {
        // Null ids are not recorded, so the set holds only real relationship ids.
        if (reference is not null) _firstTitlePage.Add(reference);
    }

    public void SetLastSection(IReadOnlyXElement sectPr)
    {
        // A null sectPr leaves the cursor on its previous section.
        if (sectPr is not null)
        {
            _lastSectionReferenceSet = _sectionReferenceSets[UuidUtils.GetUuid(sectPr)];
        }
    }

    /// <summary>
    /// For sections A, B, C where only A declares Even r3, starting at C gives (r3, true). If no
    /// section declares the type, it gives (null, false).
    /// </summary>
    static (string Id, bool Inherited) FindIdWithType(IDictListNode<RunnerReferenceSet> sectionNode, RunnerType type)
    {
        var current = sectionNode.Value.GetId(type);

        if (current is not null)
            return (current, false);

        while (sectionNode.Previous is not null)
        {
            sectionNode = sectionNode.Previous;
            var id = sectionNode.Value.GetId(type);

            if (id is not null)
                return (id, true);
        }
        //did not find in any other sections
        return (null, false);
    }
}
