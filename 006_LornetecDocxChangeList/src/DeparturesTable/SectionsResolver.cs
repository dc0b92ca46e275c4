/*
 * Builds a parent and child hierarchy of numbered clause sections from paragraph numbering data
 * and the document's token tree, then places clause tokens within it. The constructor indexes the
 * numbering infos and every token by id and records each token's depth. It computes each section's
 * horizontal limits from the smallest x of its numbering and text leaves, and only then builds the
 * hierarchy, because parent guessing reads those limits. Parents come first from a map of
 * numbering transitions filled while sections are visited in SectionId order, and otherwise from
 * indentation against the two most recent open sections. ResolveClauseSectionInfo reuses the
 * finished hierarchy and limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using System.Reflection;

namespace Lornetec.Docx.ChangeList.DeparturesTable
{
    internal class SectionsResolver
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Finished hierarchy keyed by SectionId; a section whose numbering token was not found is
        /// absent, so parent ids and lookups must tolerate that.
        /// </summary>
        private readonly IDictionary<int, ClauseSectionInfo> _numberingStructure;

        /// <summary>
        /// Per SectionId, RangeLeft is where the numbering starts and RangeRight is where the
        /// paragraph text starts, with int.MaxValue when nothing was measured.
        /// </summary>
        private readonly IDictionary<int, (double RangeLeft, double RangeRight)>
            _numberingSectionLimits;

        /// <summary>
        /// Reverse index from a numbering paragraph's TokenId to its SectionId; ToDictionary throws
        /// if two infos share a TokenId.
        /// </summary>
        private readonly IDictionary<TokenId, int> _numberingParagraphTokendThresholdId;
        private readonly IDictionary<int, ParagraphNumberingInfo> _paragraphNumberingInfos;
        /// <summary>
        /// Maps an abstract numbering id and a numbering path string to a section id, or to null
        /// when no parent was found; it is filled while the hierarchy is built.
        /// </summary>
        private readonly Dictionary<(string AbstractId, string NumPath), int?> _abstractIdToNumberingIdMapping = new Dictionary<(string, string), int?>();
        private readonly IDictionary<TokenId, Token> _paragraphNumberingTokens;
        /// <summary>
        /// Despite the name, holds each token's depth level in the tree, keyed by token id; a
        /// missing id reads as 0 through GetValueOrDefault.
        /// </summary>
        private readonly IDictionary<TokenId, int> _paragraphNumberingTokenIds;


        public SectionsResolver(IReadOnlyList<ParagraphNumberingInfo> paragraphNumberingInfos,
            RootToken documentTokensContainer)
        {
            // ToDictionary throws on a duplicate SectionId, so each numbering info must have a
            // unique section.
            _paragraphNumberingInfos =
                paragraphNumberingInfos.ToDictionary(n => n.SectionId);
            _numberingParagraphTokendThresholdId = _paragraphNumberingInfos.Values
                .ToDictionary(n => n.TokenId, n => n.SectionId);


            var documentTokens = documentTokensContainer.DescendantsAndSelfWithDepthLevel()
                .ToDictionaryIgnoringDoubles(t => t.token.Id);
            _paragraphNumberingTokens = documentTokens.ToDictionary(t => t.Key, t => t.Value.token);
            _paragraphNumberingTokenIds = documentTokens.ToDictionary(t => t.Key, t => t.Value.level);

            // Must run before ComputeDocumentSectionHierarchy, whose parent fallback reads
            // _numberingSectionLimits.
            _numberingSectionLimits = ComputeNumberingSectionLimits();
            _numberingStructure = ComputeDocumentSectionHierarchy();
        }

        /// <summary>
        /// Builds a new list on every read.
        /// </summary>
        public IList<ClauseSectionInfo> Sections => _numberingStructure.Values.ToList();

        private Dictionary<int, (double RangeLeft, double RangeRight)> ComputeNumberingSectionLimits()
        {
            // Example: numbering leaves starting at x 72 and text at x 108 give (72, 108); with no
            // numbering leaf both limits come from the text, giving (108, 108).
            return _paragraphNumberingInfos.ToDictionary(
                n => n.Key,
                n =>
                {
                    var t = _paragraphNumberingTokens.GetValueOrDefault(n.Value.TokenId);
                    var level1RangeLimit = MinimumXFromTokenWithType(t, t => t is NumberingToken);
                    var level2RangeLimit = MinimumXFromTokenWithType(t, t => !(t is NumberingToken));
                    return (RangeLeft: level1RangeLimit ?? level2RangeLimit ?? int.MaxValue,
                        RangeRight: level2RangeLimit ?? int.MaxValue);
                });
        }

        /// <summary>
        /// Points both the current and the previous numbering key of the paragraph at sectionId, so
        /// a later child whose path minus its last element equals either key finds this section as
        /// its parent.
        /// </summary>
        private void AddTransitionOnceBetweenSchedules(ParagraphNumberingInfo numberingInfo, int? sectionId)
        {
            var currentTransition = (numberingInfo.CurrentAbstractNumId, numberingInfo.CurrentNumPath?.ArrayToString());
            var previousTransition = (numberingInfo.PreviousAbstractNumId, numberingInfo.PreviousNumPath?.ArrayToString());
            _abstractIdToNumberingIdMapping[currentTransition] =
                _abstractIdToNumberingIdMapping[previousTransition] = sectionId;
        }

        private IDictionary<int, ClauseSectionInfo> ComputeDocumentSectionHierarchy()
        {
            // Picks the (previous, current) abstract id pair seen in more than half of the
            // paragraphs; for 10 paragraphs a pair needs at least 6. When no pair qualifies the
            // default (null, null) is kept, and any paragraph with a null id then matches below.
            var mainAbstractNumIdRelation = _paragraphNumberingInfos.Values
                .GroupCount(n => (n.PreviousAbstractNumId, n.CurrentAbstractNumId))
                .Where(g => g.Value > 0.5 * _paragraphNumberingInfos.Count)
                .OrderByDescending(g => g.Value)
                .Select(g => g.Key)
                .FirstOrDefault();

            Logger.Info("Building Document Section Hierarchy");

            var structure = new Dictionary<int, ClauseSectionInfo>();
            List<ClauseSectionInfo> currentSections = new List<ClauseSectionInfo>();
            var containsChangeInNumbering = false;
            foreach (var paragraphNumberingInfo in _paragraphNumberingInfos.Values.OrderBy(n => n.SectionId))
            {
                // Receives the flag as it stood before this paragraph updates it.
                var parentId = ResolveParentNumberingSection(paragraphNumberingInfo, currentSections,
                    containsChangeInNumbering);
                // A mapped parent can be a section that was skipped for a missing token or that
                // was not visited yet; it is dropped rather than left dangling.
                if (parentId != null && !structure.ContainsKey(parentId.Value))
                {
                    parentId = null;
                }
                if (parentId != null)
                {
                    // Keeps the open sections only up to the first one that has the same parent,
                    // so that sibling and everything after it close.
                    currentSections = currentSections.TakeWhile(p => p.ParentId != parentId).ToList();
                }

                // Once set, the flag stays true for every later paragraph because of the |=.
                containsChangeInNumbering |= paragraphNumberingInfo.PreviousAbstractNumId ==
                                             mainAbstractNumIdRelation.Item1
                                             || paragraphNumberingInfo.CurrentAbstractNumId ==
                                             mainAbstractNumIdRelation.Item2;

                var numberingToken = _paragraphNumberingTokens.GetValueOrDefault(paragraphNumberingInfo.TokenId);

                if (numberingToken == null)
                {
                    Logger.Warn(
                        $"Numbering paragraph token not found for numbering section {paragraphNumberingInfo.SectionId}");
                    continue;
                }

                var initialText = numberingToken.DescendantsAndSelf().Select(t => t.Id.ToString()).ToList();

                var clauseSectionInfo = new ClauseSectionInfo(
                    paragraphNumberingInfo.SectionId,
                    parentId,
                    text: paragraphNumberingInfo.CurrentValue ?? paragraphNumberingInfo.PreviousValue ??
                        string.Empty,
                    isMainSection: containsChangeInNumbering,
                    initialText);

                // Marks every ancestor as a main section, replacing each stored record through a
                // with copy, up to the root or a section with no ParentId.
                if (containsChangeInNumbering)
                {
                    while (parentId != null)
                    {
                        var parentTokenData = structure[parentId.Value];

                        structure[parentId.Value] = parentTokenData with { IsMainSection = true };

                        parentId = parentTokenData.ParentId;
                    }
                }

                currentSections.Add(clauseSectionInfo);
                structure[clauseSectionInfo.Id] = clauseSectionInfo;
            }

            return structure;
        }

        /// <summary>
        /// A parent comes first from the transition map, then from indentation, and is rejected if
        /// its token lies deeper in the tree than this paragraph's token. The method also updates
        /// the map, so calling it changes state.
        /// </summary>
        protected virtual int? ResolveParentNumberingSection(ParagraphNumberingInfo paragraphNumberingInfo,
            List<ClauseSectionInfo> currentSections, bool isMainSection)
        {
            var transitionPair = GetTransitionPair(paragraphNumberingInfo);

            int? parentId;

            // we check if our current structure can tell us where to get our parent
            if (!_abstractIdToNumberingIdMapping.TryGetValue(transitionPair, out parentId) ||
                parentId != null && currentSections.All(s => s.Id != parentId))
            {
                // If this finds nothing, parentId keeps the value from the lookup, which is null
                // when the key was absent.
                if (TryGetParentClauseSectionId(currentSections, paragraphNumberingInfo, isMainSection, out var pid))
                {
                    parentId = pid;
                } 
            }

            if (parentId != null && _paragraphNumberingInfos.TryGetValue(parentId.Value, out var parentToToken) &&
                _paragraphNumberingTokenIds.GetValueOrDefault(parentToToken.TokenId) >
                _paragraphNumberingTokenIds.GetValueOrDefault(paragraphNumberingInfo.TokenId))
            {
                parentId = null;
            }

            // The assignment below runs after this call, so when a key built here equals the
            // transition pair, for example when both paths are null, the parent mapping overrides
            // it.
            AddTransitionOnceBetweenSchedules(paragraphNumberingInfo, paragraphNumberingInfo.SectionId);

            _abstractIdToNumberingIdMapping[transitionPair] = parentId;

            return parentId;
        }

        private bool TryGetParentClauseSectionId(List<ClauseSectionInfo> currentSections,
            ParagraphNumberingInfo paragraphNumberingInfo, bool isMainSection, out int? parentId)
        {
            var sectionLimits = _numberingSectionLimits[paragraphNumberingInfo.SectionId];

            // Skip with a negative count skips nothing, so fewer than two open sections are all
            // considered. When isMainSection is false no candidate passes and the method returns
            // false.
            var projectedParentSection = currentSections
                .Skip(currentSections.Count - 2)
                .Where(s => isMainSection && FitSectionsLimits(sectionLimits, s))
                .ToList()
                .LastOrDefault();

            parentId = null;
            if (projectedParentSection != null)
            {
                parentId = projectedParentSection.Id;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: path [0, 1] under abstract id A gives A and the string of [0], which is the key
        /// a parent with path [0] registered for itself.
        /// </summary>
        private static (string, string) GetTransitionPair(ParagraphNumberingInfo c) =>
            (c.CurrentAbstractNumId ?? c.PreviousAbstractNumId,
                (c.CurrentNumPath ?? c.PreviousNumPath)?.Reverse().Skip(1).Reverse()
                .ToArray().ArrayToString());

        public (ClauseSectionInfo currentSectionParent, ClauseSectionInfo currentSection, ClauseSectionInfo
            documentTokenSection) ResolveClauseSectionInfo(
                ContainerToken clauseToken, ClauseSectionInfo currentSection)
        {
            // The clause counts as a numbered section if its own id is a numbering paragraph token
            // or if a descendant's ParentId is one. Any stops at the first hit, so the out
            // variable holds that section id.
            var documentTokenSection =
                _numberingParagraphTokendThresholdId.TryGetValue(clauseToken.Id,
                    out var documentTokenSectionId) ||
                clauseToken.Descendants().Any(childToken =>
                    _numberingParagraphTokendThresholdId.TryGetValue(childToken.ParentId,
                        out documentTokenSectionId))
                    ? _numberingStructure[documentTokenSectionId]
                    : null;
            var currentSectionParentId = documentTokenSection?.ParentId;

            // This check is for cases wereh the clause section resuscitates and changes their parent

            if (documentTokenSection == null && currentSection != null)
            {
                // With no numbering match, the smallest x over all of the clause's leaves places
                // it under the nearest enclosing section, starting from the caller's current
                // section and moving up.
                var leftRightLimits =
                    MinimumXFromTokenWithType(clauseToken, t => true) ??
                    int.MaxValue;
                currentSection =
                    GetSectionContainingLeftRightLimits(leftRightLimits, currentSection);
                // In this branch the returned parent is the containing section itself.
                currentSectionParentId = currentSection?.Id;
            }

            return (
                currentSectionParentId != null ? _numberingStructure[currentSectionParentId.Value] : null,
                currentSection,
                documentTokenSection);
        }

        /// <summary>
        /// With RangeLeft given, as in the parent search, the candidate fits only if it starts
        /// strictly right of the section's numbering. Otherwise, for section (72, 108) a clause at
        /// x 80 fits because 80 &gt; 72 + 5, and one at x 75 does not; a section without separate
        /// numbering needs x &gt;= RangeRight.
        /// </summary>
        private bool FitSectionsLimits((double? RangeLeft, double RangeRight) leftRightLimits,
            ClauseSectionInfo section)
        {
            var (rangeLeft, rangeRight) = _numberingSectionLimits[section.Id];
            if (leftRightLimits.RangeLeft.HasValue)
            {
                return leftRightLimits.RangeLeft.Value > rangeLeft;
            }

            return rangeLeft < rangeRight
                ? leftRightLimits.RangeRight > rangeLeft + 5d
                : leftRightLimits.RangeRight >= rangeRight;
        }

        private ClauseSectionInfo GetSectionContainingLeftRightLimits(
            double leftRightLimits, ClauseSectionInfo clauseSectionInfo)
        {
            var section = clauseSectionInfo;
            while (section != null)
            {
                if (FitSectionsLimits((null, leftRightLimits), section))
                {
                    break;
                }

                // Returns null when no ancestor fits or when an ancestor is not in the hierarchy.
                section = (section.ParentId != null
                    ? _numberingStructure.GetValueOrDefault(section.ParentId.Value)
                    : null);
            }

            return section;
        }

        /// <summary>
        /// Containers recurse into their children and are never tested by the predicate themselves;
        /// only leaves are filtered, and each contributes the smallest Left of its region
        /// rectangles.
        /// </summary>
        private static double? MinimumXFromTokenWithType(Token token, Predicate<Token> c) =>
            token switch
            {
                null => null,
                ContainerToken g => g.ChildTokens.Select(t => MinimumXFromTokenWithType(t, c)).MinOrDefault(),
                _ when !c(token) => null,
                _ => token.Region?.SelectMany(r => r.Rectangles).Select(r => r.Left).MinOrDefault()
            };
    }
}
