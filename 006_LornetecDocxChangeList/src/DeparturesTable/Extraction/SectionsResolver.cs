/*
 * Builds a parent/child hierarchy of numbered paragraph sections from numbering records and token
 * layout, then places clause tokens within it. The constructor indexes the numbering records and
 * all document tokens and measures each section's left edges before building the hierarchy,
 * because the hierarchy pass reads those measurements. Sections are walked in id order: a parent
 * comes from a lookup keyed by abstract numbering id and parent numbering path, or else from
 * horizontal position against the newest open sections on a stack. Sections at or after the first
 * paragraph of the majority numbering scheme, and their ancestors, are flagged as main.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction;

internal class SectionsResolver
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(SectionsResolver));

    private readonly Dictionary<int, ClauseSectionInfo> _sectionMap;
    /// <summary>
    /// Per section id: left edge of its number (or of its text when it has no number), then left
    /// edge of its text; int.MaxValue stands in where nothing was measured.
    /// </summary>
    private readonly Dictionary<int, (double, double)> _paragraphSectionInfo;
    private readonly Dictionary<TokenId, int> _paragraphSectionIdMap;
    private readonly Dictionary<int, ParagraphNumberingInfo> _paragraphSectionMap;
    /// <summary>
    /// Maps an (abstract numbering id, numbering path string) key to the section last registered
    /// under it, or to null once resolution found no parent there.
    /// </summary>
    private readonly Dictionary<(string?, string?), int?> _absIdTopLevelSectionMap = new();
    private readonly Dictionary<TokenId, Token> _paragraphTokenMap;

    /// <summary>
    /// Despite the name, holds the depth level each token has in the document tree.
    /// </summary>
    private readonly Dictionary<TokenId, int> _tokenToSectionIdMap;

    public SectionsResolver(IReadOnlyList<ParagraphNumberingInfo> paragraphNumberingInfos,
        RootToken documentTokensContainer)
    {
        // ToDictionary throws if two records share a section id, or later if two share a token id.
        _paragraphSectionMap = paragraphNumberingInfos.ToDictionary(n=> n.SectionId, n=>n);
        _paragraphSectionIdMap = _paragraphSectionMap.Values.ToDictionary(n=>n.TokenId, n=>n.SectionId);
        var allDocumentTokensDictionary = documentTokensContainer.DescendantsAndSelfWithDepthLevel().ToDictionaryIgnoringDoubles(t => t.Item1.Id);
        _paragraphTokenMap = allDocumentTokensDictionary.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Item1);
        _tokenToSectionIdMap = allDocumentTokensDictionary.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Item2);
        // Must run before GetClauseSectionDict, which reads these positions.
        _paragraphSectionInfo = GetInformationForParagraphTokens();
        _sectionMap = GetClauseSectionDict();
    }

    private void AddOrUpdateAbsIdNumPathMapping(ParagraphNumberingInfo record, int? id)
    {
        // Registers the section under both its current and previous numbering keys, so a later
        // paragraph whose parent path matches either one can find it.
        _absIdTopLevelSectionMap[(record.CurrentAbstractNumId, record.CurrentNumPath?.ArrayToString())] = _absIdTopLevelSectionMap[(record.PreviousAbstractNumId, record.PreviousNumPath?.ArrayToString())] =
            id;
    }

    private Dictionary<int, ClauseSectionInfo> GetClauseSectionDict()
    {
        // Perform a very naive attempt at finding main section
        var mainNumAbsIds = _paragraphSectionMap.Values.GroupCount(n => (n.PreviousAbstractNumId, n.CurrentAbstractNumId))
            .Where(g => g.Value > 0.5 * _paragraphSectionMap.Count).OrderByDescending(g => g.Value).Select(g => g.Key).FirstOrDefault();

        Logger.Info("Building Document Section Hierarchy");
        var sectionMap = new Dictionary<int, ClauseSectionInfo>();
        var sectionStack = new List<ClauseSectionInfo>();

        var isMainSubSection = false;
        foreach (var token in _paragraphSectionMap.Values.OrderBy(n => n.SectionId))
        {
            var parentId = ResolveClauseParentSection(token, sectionStack, isMainSubSection);

            if (parentId.HasValue)
            {
                // Drops the earlier siblings that share the resolved parent and everything opened
                // after them, so the stack keeps only the chain from the root to the new parent.
                sectionStack = [.. sectionStack.TakeWhile(p => p.ParentId != parentId)];
            }

            // Sticky flag: once a record matches the main scheme, every later section is treated
            // as main too.
            isMainSubSection |= token.PreviousAbstractNumId == mainNumAbsIds.Item1 ||
                                token.CurrentAbstractNumId == mainNumAbsIds.Item2;

            // Use the base token here, since the paragraph token won't have a document token associated with it
            if (_paragraphTokenMap.ValueOrDefault(token.TokenId) == null)
            {
                Logger.Warn($"Numbering paragraph token not found for numbering section {token.SectionId}");
                // The resolver has already registered this section under its numbering keys; those
                // entries are removed so no later paragraph is parented to a section that is never
                // created.
                foreach (var skippedKey in _absIdTopLevelSectionMap.Where(kv => kv.Value == token.SectionId).Select(kv => kv.Key).ToList())
                {
                    _absIdTopLevelSectionMap.Remove(skippedKey);
                }
                continue;
            }

            var section = new ClauseSectionInfo(token.SectionId, parentId, isMainSubSection);

            if (isMainSubSection)
            {
                // Walks up the parent chain, rewriting each ancestor as a main section; records
                // are replaced via "with", so the map entry is reassigned.
                while (parentId != null)
                {
                    var parentSection = sectionMap[parentId.Value];
                    sectionMap[parentId.Value] = parentSection with { IsMainSection = true };
                    parentId = parentSection.ParentId;
                }
            }

            sectionStack.Add(section);
            sectionMap[section.Id] = section;
        }

        return sectionMap;
    }

    private int? ResolveClauseParentSection(ParagraphNumberingInfo token, List<ClauseSectionInfo> sectionStack, bool isMainSubSection)
    {
        var key = GetAbstractNumberingKey(token);

        // A cached parent is used as is unless the key is unknown or the cached section is no
        // longer on the open stack; only then is position matching tried, and the cached value is
        // kept if it fails.
        if ((!_absIdTopLevelSectionMap.TryGetValue(key, out var result) || result != null && sectionStack.All(s => s.Id != result)) &&
            SetClauseSectionParentExactPositions(sectionStack, token, isMainSubSection, out var exactResult))
        {
            result = exactResult;
        }

        // Rejects a parent that sits deeper in the token tree than the paragraph itself.
        if (result != null && _paragraphSectionMap.TryGetValue(result.Value, out var paragraphSectionInfo) &&
            _tokenToSectionIdMap.ValueOrDefault(paragraphSectionInfo.TokenId) > _tokenToSectionIdMap.ValueOrDefault(token.TokenId))
        {
            result = null;
        }

        // The key is written after the current and previous keys, so the parent result wins if the
        // keys coincide.
        AddOrUpdateAbsIdNumPathMapping(token, token.SectionId);
        _absIdTopLevelSectionMap[key] = result;
        return result;
    }

    private bool SetClauseSectionParentExactPositions(List<ClauseSectionInfo> sectionStack, ParagraphNumberingInfo token,
        bool isMainSubSection, out int? result)
    {
        var (clauseLeftX, clauseRightX) = _paragraphSectionInfo[token.SectionId];

        // Only the last two open sections are candidates (with two or fewer, all of them); the
        // last match wins, and no match is possible outside main sections.
        result = sectionStack.Skip(sectionStack.Count - 2).Where(section =>
        {
            if (isMainSubSection)
            {
                return IsNumberSectionParent((clauseLeftX, clauseRightX), section);
            }

            return false;
        }).ToList().LastOrDefault()?.Id;
        return result != null;
    }

    private static (string? currAbstractNumId, string? currRelLevelAbstractNumId) GetAbstractNumberingKey(ParagraphNumberingInfo numberingInfo)
    {
        var currAbstractNumId = numberingInfo.CurrentAbstractNumId ?? numberingInfo.PreviousAbstractNumId;
        var path = numberingInfo.CurrentNumPath ?? numberingInfo.PreviousNumPath;
        // Drops the last path element to form the parent level: a paragraph with path [1,2,3] is
        // looked up under [1,2], while it registers itself under [1,2,3].
        var currRelLevelAbstractNumId = path?.Reverse().Skip(1).Reverse().ToArray().ArrayToString();
        return (currAbstractNumId, currRelLevelAbstractNumId);
    }

    public (ClauseSectionInfo?, ClauseSectionInfo?, ClauseSectionInfo?) ResolveClauseSectionInfo(ContainerToken clauseToken,
        ClauseSectionInfo? currentSection)
    {
        // Matches either the clause itself or any descendant whose direct parent token is a
        // numbered paragraph.
        var sectionMap = _paragraphSectionIdMap.TryGetValue(clauseToken.Id, out var section) ||
                         clauseToken.Descendants().Any(childToken => _paragraphSectionIdMap.TryGetValue(childToken.ParentId, out section))
            ? _sectionMap[section]
            : null; // Tries to use the clauses number section to find its desired parent section

        var sectionId = sectionMap?.ParentId;
        // Unnumbered clause: its leftmost edge decides how far up from the current section it
        // belongs; a clause with no measurable edge uses int.MaxValue and so nests under the
        // current section.
        if (sectionMap == null && currentSection?.Id != null)
        {
            double? minX = GetMinX(clauseToken, t => true) ?? int.MaxValue;

            currentSection = GetNearestAncestorSection(minX.Value, currentSection);

            sectionId = currentSection?.Id;
        }

        // Returns the parent section, the possibly re-chosen current section, and the clause's own
        // numbered section.
        return (sectionId != null ? _sectionMap[sectionId.Value] : null, currentSection, sectionMap);

    }

    private bool IsNumberSectionParent((double?, double) clause, ClauseSectionInfo section)
    {
        var paragraph = _paragraphSectionInfo[section.Id];
        var (numberTokenLeftX, clauseTokenLeftX) = clause;
        if (numberTokenLeftX.HasValue)
        {
            // A given number edge makes the section a parent when the clause number starts to its
            // right.
            return numberTokenLeftX > paragraph.Item1;
        }

        // For a hanging number (number left of text) the clause text must start more than 5 units
        // right of the number: section (72, 90) takes text at 80 but not at 75. Otherwise the
        // clause text must reach the section's text edge.
        return paragraph.Item1 < paragraph.Item2 ? clauseTokenLeftX > paragraph.Item1 + 5 : clauseTokenLeftX >= paragraph.Item2;
    }
    private ClauseSectionInfo? GetNearestAncestorSection(double minX, ClauseSectionInfo? startSection)
    {
        ClauseSectionInfo? section = startSection;
        while (section != null)
        {
            // Stops at the first section, starting from the current one, that can enclose the
            // clause; reaching the root without a match yields null.
            if (IsNumberSectionParent((null, minX), section))
            {
                break;
            }

            section = section.ParentId != null ? _sectionMap.ValueOrDefault(section.ParentId.Value) : null;
        }

        return section;
    }

    private static double? GetMinX(Token? token, Predicate<Token> expectedCondition)
    {
        if (token == null)
        {
            return null;
        }

        if (token is ContainerToken container)
        {
            // Containers recurse into every child whatever the predicate, so the condition filters
            // only leaf tokens.
            return container.ChildTokens.Select(t => GetMinX(t, expectedCondition)).MinOrDefault();
        }

        if (!expectedCondition(token))
        {
            return null;
        }

        return token.Region?.SelectMany(r => r.Rectangles).Select(r => r.Left).MinOrDefault();
    }

    private (double, double) GetClauseSectionInfo(KeyValuePair<int, ParagraphNumberingInfo> section)
    {
        var token = _paragraphTokenMap.ValueOrDefault(section.Value.TokenId);
        var tokenLeftX = GetMinX(token, t => t is not NumberingToken);
        var numberLeftX = GetMinX(token, t => t is NumberingToken);
        // A paragraph with no number uses its text edge for both values; a missing token yields
        // int.MaxValue for both.
        var sectionLeftX = (numberLeftX ?? tokenLeftX) ?? (double)int.MaxValue;
        return (sectionLeftX, tokenLeftX ?? (double)int.MaxValue);
    }

    private Dictionary<int, (double, double)> GetInformationForParagraphTokens()
    {
        return _paragraphSectionMap.ToDictionary(s => s.Key, GetClauseSectionInfo);
    }
}
