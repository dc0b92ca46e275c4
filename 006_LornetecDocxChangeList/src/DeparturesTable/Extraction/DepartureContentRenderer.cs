/*
 * Turns one departure entry into three blocks of document content: a context paragraph, the
 * paragraphs of the departing clauses and a changes column. Render picks the clause list and calls
 * GetPreviousContent (or the italic preamble marker), GetCurrentContent and GetChangeReportContent
 * in that order, because the annotation tokens that GetCurrentContent pulls out of clause text are
 * then printed first in the changes column. Comment shading colours are assigned once per entry
 * and shared by the clause text and the comment paragraphs, so the same comment looks the same in
 * both. The fullClauseText flag switches between filling gaps with the real intervening clauses
 * and marking them with "[...]" dividers and a word-truncated context.
 */
using System.Drawing;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.ChangeList.Json.DTO;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Redline;
using Lornetec.Utilities.NetStandard.Extensions;
using Color = System.Drawing.Color;
using ColorProperty = Lornetec.Docx.Model.Styles.Properties.Color;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction;

internal sealed partial class DepartureContentRenderer
{
    /// <summary>
    /// Shading colours handed out in turn to commented tokens; the comment paragraphs fall back to
    /// the first entry when a comment has no assigned colour.
    /// </summary>
    private static readonly Color[] commentPalette =
    [
        Color.FromArgb(0, 253, 233, 149), // Yellow #FDE995
        Color.FromArgb(0, 249, 223, 190), // Peach #F9DFBE
        Color.FromArgb(0, 249, 208, 190), // Salmon #F9D0BE
        Color.FromArgb(0, 226, 236, 192), // Sage #E2ECC0
        Color.FromArgb(0, 192, 226, 236), // Sky #C0E2EC
    ];

    /// <summary>
    /// Tokens whose text starts with one of these prefixes, compared case-insensitively, are taken
    /// out of the clause body and shown in the changes column instead.
    /// </summary>
    private static readonly string[] AnnotationPhraseStarts = ["[Proponent Note:", "[Proponent Comment:"];

    private readonly IDictionary<int, ExtendedClauseInfo> clausesById;
    /// <summary>
    /// Ids of clauses that close their parent; a departure ending on one of these needs no trailing
    /// gap marker.
    /// </summary>
    private readonly ISet<int> lastSubclauses;
    private readonly StyledRunContentFormatter runFormatter;
    private readonly IDictionary<string, ExtendedTokenInfo> tokensById;
    private readonly bool fullClauseText;

    public DepartureContentRenderer(
        IDictionary<int, ExtendedClauseInfo> clausesById,
        ISet<int> lastSubclauses,
        StyledRunContentFormatter runFormatter,
        IDictionary<string, ExtendedTokenInfo> tokensById,
        bool fullClauseText)
    {
        this.clausesById = clausesById;
        this.lastSubclauses = lastSubclauses;
        this.runFormatter = runFormatter;
        this.tokensById = tokensById;
        this.fullClauseText = fullClauseText;
    }

    /// <summary>
    /// In fullClauseText mode clauses are de-duplicated and sorted by id so the id-gap detection in
    /// GetCurrentContent sees ascending ids; otherwise the entry's own order and any repeats are
    /// kept.
    /// </summary>
    public DepartureContent Render(DepartureEntry departureEntry)
    {
        var allClauses = fullClauseText
            ? departureEntry.AllClauses
                .DistinctBy(clause => clause.Id)
                .OrderBy(clause => clause.Id)
                .ToList()
            : departureEntry.AllClauses.ToList();

        // GetContextClauses collects headers from the nearest one upward, so the list is reversed
        // to run from the outermost section header inwards.
        var content = departureEntry.IsPreamble
            ? GetPreambleContent()
            : GetPreviousContent(GetContextClauses(departureEntry.ParagraphIndex).EnumerateReversed());

        var commentColors = GetCommentColors(allClauses);

        var (currentClauseParagraphs, clauseTokens) = GetCurrentContent(allClauses, commentColors);
        // Must run after GetCurrentContent, which fills clauseTokens with the annotation tokens
        // this call prints first.
        var changesParagraphs = GetChangeReportContent(allClauses, departureEntry.ChangeReportItems.ToList(), clauseTokens, commentColors);
        return new DepartureContent(
            content.ToEnumerable().AsReadOnlyList(),
            currentClauseParagraphs.AsReadOnlyList(),
            changesParagraphs.AsReadOnlyList()
        );
    }

    private static Paragraph GetPreambleContent()
    {
        var style = new Style<RunProperties>
        {
            Properties = RunProperties.Empty.With(new Italic(true)),
        };

        const string preamble = "preamble";
        return new Paragraph(new Text(preamble).SetStyle(style));
    }

    /// <summary>
    /// Assigns colours per commented token in a cycle, for example the sixth commented token wraps
    /// back to yellow since 5 % 5 is 0, and every comment id on that token shares its colour.
    /// </summary>
    private static Dictionary<string, Color> GetCommentColors(IEnumerable<ExtendedClauseInfo> allClauses)
    {
        var tokenToColor = new List<(string Id, Color Color)>();
        var colorIndex = 0;

        var clausesWithComments = allClauses
            .SelectMany(clause => clause.Tokens)
            .Where(token => token.HasComments);
        foreach (var token in clausesWithComments)
        {
            var color = commentPalette[colorIndex];
            colorIndex = (colorIndex + 1) % commentPalette.Length;
            tokenToColor.AddRange(token.CommentIds.Select(commentId => (commentId, color)));
        }

        // A comment id spread over several tokens is listed several times; the list is reversed
        // before the duplicate-tolerant conversion, which decides which of those colours the id
        // keeps.
        return tokenToColor.EnumerateReversed().ToDictionaryIgnoringDoubles(t => t.Item1, t => t.Item2);
    }

    /// <summary>
    /// Renders each clause as one indented paragraph, inserting filler clauses or "[...]" dividers
    /// where ids jump, and returns the annotation tokens split off along the way.
    /// </summary>
    private (IEnumerable<Paragraph> Paragraphs, IEnumerable<ExtendedTokenInfo> AnnotationTokens) GetCurrentContent(
        List<ExtendedClauseInfo> allClauses,
        Dictionary<string, Color> commentColors)
    {
        var paragraphs = new List<Paragraph>();
        var clauseTokens = new List<ExtendedTokenInfo>();

        // Shared with GetFillingParagraphs, which adds each filler id it emits, so no clause is
        // printed twice across the loop and the trailing fill.
        var shownClauseIds = allClauses.Select(clause => clause.Id).AsHashSet();
        // Records the indent each rendered clause received, so filler clauses can be placed
        // relative to their nearest rendered ancestor.
        var renderedIndents = new Dictionary<int, int>();
        int? previousClauseId = null;
        var indentLevel = 0;

        foreach (var (selectedClause, index) in allClauses.SelectWithIndex())
        {
            // The annotation tokens are appended to clauseTokens here even when the remaining
            // clause turns out empty and is skipped.
            var clauseContent = SplitAnnotationTokens(selectedClause, clauseTokens);

            if (!clauseContent.Any())
            {
                continue;
            }

            // Ids are treated as consecutive document positions: going from clause 4 to clause 7
            // leaves 5 and 6 unshown, which triggers filling or a divider.
            if (previousClauseId.HasValue && previousClauseId.Value != selectedClause.Id - 1)
            {
                if (fullClauseText)
                {
                    paragraphs.AddRange(GetFillingParagraphs(
                        GetBetweenClauses(previousClauseId.Value, selectedClause.Id),
                        shownClauseIds,
                        renderedIndents,
                        indentLevel - 1));
                }
                else
                {
                    paragraphs.Add(GetDividerParagraph().WithIndent(indentLevel - 1));
                }
            }

            // Index is the position in allClauses, counting skipped empty clauses, so a first
            // clause that was skipped means the next one never gets the extra first-clause indent.
            var (updatedIndent, hasNumbering) = GetIndentLevel(clauseContent, index, indentLevel);
            indentLevel = updatedIndent;

            // A token is shaded by the colour of its first comment id only, and only if that id
            // received a colour.
            var paragraphContent = GetClauseContent(
                clauseContent,
                t => t.CommentIds.Any() && commentColors.TryGetValue(t.CommentIds[0], out var color)
                    ? color
                    : null
            );
            paragraphs.Add(new Paragraph(paragraphContent).WithIndent(indentLevel, hasNumbering));
            previousClauseId = selectedClause.Id;
            renderedIndents[selectedClause.Id] = indentLevel;
            // Pre-increments for the next clause; GetIndentLevel undoes this when the next clause
            // has no numbering, and the fill and divider calls use indentLevel - 1 to get back to
            // the last clause's level.
            indentLevel++;
        }

        // A trailing gap exists when several clauses are shown and the last one is not the final
        // subclause of its parent, so later siblings follow in the source.
        var hasTrailingGap = allClauses.Count > 1
            && previousClauseId.HasValue
            && !lastSubclauses.Contains(previousClauseId.Value);

        // In full mode the trailing fill runs whenever a clause was rendered: with a gap it adds
        // the later siblings under the same parent, without one only the last clause's own
        // descendants.
        if (fullClauseText && previousClauseId.HasValue)
        {
            paragraphs.AddRange(GetFillingParagraphs(
                GetAncestorClauses(previousClauseId.Value, hasTrailingGap),
                shownClauseIds,
                renderedIndents,
                indentLevel - 1));
        }
        else if (hasTrailingGap)
        {
            paragraphs.Add(GetDividerParagraph().WithIndent(indentLevel - 1));
        }

        return (paragraphs, clauseTokens);
    }

    /// <summary>
    /// Returns the clause tokens without the annotations and appends the annotations to the
    /// caller's list, so that list is mutated as a side effect.
    /// </summary>
    private static List<ExtendedTokenInfo> SplitAnnotationTokens(ExtendedClauseInfo clause, List<ExtendedTokenInfo> annotationTokens)
    {
        var clauseAnnotations = clause.Tokens
            .Where(t => AnnotationPhraseStarts.Any(phrase => t.Text != null && t.Text.StartsWithIgnoringCase(phrase)))
            .ToList();

        annotationTokens.AddRange(clauseAnnotations);
        return clause.Tokens.Except(clauseAnnotations).ToList();
    }

    /// <summary>
    /// Numbered clauses nest one level deeper than the clause before, unnumbered ones stay at its
    /// level. Trace: first numbered clause 0 to 1, then loop sets 2; next numbered stays 2, loop
    /// sets 3; next unnumbered drops to 2.
    /// </summary>
    private static (int IndentLevel, bool HasNumbering) GetIndentLevel(List<ExtendedTokenInfo> clauseTokens, int index, int indentLevel)
    {
        var hasNumbering = HasNumbering(clauseTokens);
        if (index == 0 && hasNumbering)
        {
            indentLevel++;
        }

        if (index > 0 && !hasNumbering)
        {
            indentLevel--;
        }

        return (indentLevel, hasNumbering);
    }

    private static bool HasNumbering(IEnumerable<ExtendedTokenInfo> tokens) =>
        tokens.Any(token => token.Type == TokenType.Numbering && !token.Value.IsNullOrEmpty());

    /// <summary>
    /// Lists the ids strictly between the two; for 4 and 7 that is 5 and 6, and for non-increasing
    /// ids the count clamps to zero.
    /// </summary>
    private static IEnumerable<int> GetBetweenClauses(int lastClauseId, int nextClauseId)
    {
        var missingCount = Math.Max(0, nextClauseId - lastClauseId - 1);
        return Enumerable.Range(lastClauseId + 1, missingCount);
    }

    /// <summary>
    /// Scans forward from the next id and stops at the first clause that is missing or not under
    /// the chosen ancestor, so only a contiguous run of ids is returned.
    /// </summary>
    private IEnumerable<int> GetAncestorClauses(int lastClauseId, bool includeLaterSiblings)
    {
        var lastClause = clausesById.ValueOrDefault(lastClauseId);
        // A clause with no parent, or one not found in the map, gets no trailing fill.
        if (lastClause?.ParentClauseId is not { } lowestParent)
        {
            yield break;
        }

        // With later siblings the parent is the anchor, so siblings and their descendants qualify;
        // otherwise only descendants of the last clause itself do.
        var clauseIdToConsider = includeLaterSiblings ? lowestParent : lastClauseId;
        for (var currentId = lastClauseId + 1;
             clausesById.TryGetValue(currentId, out var clause) && GetAncestorIds(clause).Contains(clauseIdToConsider);
             currentId++)
        {
            yield return currentId;
        }
    }

    /// <summary>
    /// Yields parent, grandparent and so on; the walk ends after yielding an id that has no entry
    /// in clausesById.
    /// </summary>
    private IEnumerable<int> GetAncestorIds(ExtendedClauseInfo clause)
    {
        var parentClauseId = clause.ParentClauseId;
        while (parentClauseId.HasValue)
        {
            yield return parentClauseId.Value;
            parentClauseId = clausesById.ValueOrDefault(parentClauseId.Value)?.ParentClauseId;
        }
    }

    /// <summary>
    /// Lazy iterator; callers pass it to AddRange, which enumerates it at once and so marks the ids
    /// in shownClauseIds at that point.
    /// </summary>
    private IEnumerable<Paragraph> GetFillingParagraphs(
        IEnumerable<int> clauseIds,
        ISet<int> shownClauseIds,
        IReadOnlyDictionary<int, int> renderedIndents,
        int fallbackIndent)
    {
        foreach (var clauseId in clauseIds)
        {
            // Add returns false for an id already shown, which skips duplicates; the id is still
            // marked as shown even if it is then missing from clausesById.
            if (!shownClauseIds.Add(clauseId) || !clausesById.TryGetValue(clauseId, out var fillingClause))
            {
                continue;
            }

            // Annotations in filler clauses go into a throw-away list, so they are dropped and do
            // not reach the changes column.
            var fillingTokens = SplitAnnotationTokens(fillingClause, new List<ExtendedTokenInfo>());
            var fillingContent = GetClauseContent(fillingTokens).ToList();

            if (fillingContent.Count == 0)
            {
                continue;
            }

            // Filler clauses are not written into renderedIndents, so their own descendants are
            // placed relative to the nearest rendered ancestor instead.
            var level = GetAncestorIndent(fillingClause, renderedIndents) ?? fallbackIndent;
            yield return new Paragraph(fillingContent).WithIndent(level, HasNumbering(fillingTokens));
        }
    }

    /// <summary>
    /// Places a clause one level below its closest rendered ancestor per generation: a parent
    /// rendered at 2 gives 3, a grandparent rendered at 2 gives 4; null if none was rendered.
    /// </summary>
    private int? GetAncestorIndent(ExtendedClauseInfo selectedClause, IReadOnlyDictionary<int, int> renderedIndents)
    {
        foreach (var (ancestorId, index) in GetAncestorIds(selectedClause).SelectWithIndex())
        {
            if (renderedIndents.TryGetValue(ancestorId, out var indent))
            {
                return indent + index + 1;
            }
        }
        return null;
    }

    private static Paragraph GetDividerParagraph()
    {
        return new Paragraph(new Text("[...]").ToEnumerable());
    }

    /// <summary>
    /// Lazy iterator producing, in order, the annotation tokens, each clause comment followed by
    /// its linked change items, and finally the items linked to no comment.
    /// </summary>
    private IEnumerable<Paragraph> GetChangeReportContent(
        List<ExtendedClauseInfo> clauses,
        List<ChangesReportItem> changesReportItems,
        IEnumerable<ExtendedTokenInfo> inlineCommentsTokens,
        IDictionary<string, Color> commentColors)
    {
        foreach (var token in inlineCommentsTokens)
        {
            // Revisions are turned off so annotation text appears without insert or delete markup.
            var paragraphContent = GetClauseContent(token.ToEnumerable(), useRevisions: false);
            yield return new Paragraph(paragraphContent);
        }

        // Distinct across clauses so a comment attached to several clauses is printed once.
        var inlineComments = clauses
            .SelectMany(c => c.Comments)
            .Distinct()
            .OrderBy(c => c.Id)
            .ToList();

        var commentIdsToChangeReportItems = new Dictionary<string, List<ChangesReportItem>>();
        var clausesConnectedToReportItems = new HashSet<ChangesReportItem>();

        foreach (var item in changesReportItems)
        {
            // Items with no token ids cannot be linked to a comment and fall through to the final
            // loop.
            if (item.TokenIds == null || !item.TokenIds.Any())
            {
                continue;
            }

            // Links an item to every comment carried by any of its tokens; token ids missing from
            // tokensById add nothing.
            var relevantComments = item.TokenIds
                .SelectMany(tokenId => GetCommentIdsOfToken(tokenId))
                .Distinct()
                .ToList();

            foreach (var commentId in relevantComments)
            {
                if (!commentIdsToChangeReportItems.TryGetValue(commentId, out var items))
                {
                    items = new List<ChangesReportItem>();
                    commentIdsToChangeReportItems[commentId] = items;
                }

                items.Add(item);
                // An item counts as connected once any of its tokens has a comment, even if that
                // comment is not among the clause comments printed below.
                clausesConnectedToReportItems.Add(item);
            }
        }

        foreach (var comment in inlineComments)
        {
            var commentParagraph = new Paragraph(GetCommentContent(comment));

            // The whole comment paragraph gets the shading colour its tokens got in the clause
            // text, so the two can be matched by eye.
            var paragraphWithFormatting = commentParagraph.SetStyle(new Style<ParagraphProperties>
            {
                Properties = ParagraphProperties.Empty
                    .With(new Shd(
                        ShadingValue.Clear, "auto", null, null, null,
                        commentColors.ValueOrDefault(comment.Id, commentPalette.First()).ToHexRgb(false), null, null, null))
            });

            yield return paragraphWithFormatting;

            if (!commentIdsToChangeReportItems.TryGetValue(comment.Id, out var items))
            {
                continue;
            }

            // An item linked to several comments is repeated under each of them.
            foreach (var changeItem in items)
            {
                var changeItemContent = GetChangeItemContent(changeItem).ToList();
                // Items with neither status nor notes produce no content and are left out rather
                // than printed as empty paragraphs.
                if (!changeItemContent.Any())
                {
                    continue;
                }
                yield return new Paragraph(changeItemContent);
            }
        }

        foreach (var changeItem in changesReportItems.Where(item => !clausesConnectedToReportItems.Contains(item)))
        {
            var changeItemContent = GetChangeItemContent(changeItem).ToList();
            if (!changeItemContent.Any())
            {
                continue;
            }
            yield return new Paragraph(changeItemContent);
        }
    }

    /// <summary>
    /// Builds a bold small-caps status label coloured from the status colour with any leading '#'
    /// removed, a break, then the notes text.
    /// </summary>
    private static IEnumerable<IParagraphContent> GetChangeItemContent(ChangesReportItem changeItem)
    {
        if (changeItem.StatusDetails != null)
        {
            yield return new Text(changeItem.StatusDetails?.Label ?? string.Empty)
                .SetStyle(new Style<RunProperties>
                {
                    Properties = RunProperties.Empty.With(new Bold(true)).With(new SmallCaps(true))
                        .With(new ColorProperty((changeItem.StatusDetails?.Color ?? "").TrimStart('#'))),
                });
            yield return new Break();
        }

        if (changeItem.Notes != null)
        {
            yield return new Text(changeItem.Notes);
        }
    }

    /// <summary>
    /// Renders tokens into runs after trimming blank tokens at both ends; paragraph breaks whose
    /// revision differs from the surrounding text are kept through the trim and shown as pilcrow
    /// marks.
    /// </summary>
    private IEnumerable<IParagraphContent> GetClauseContent(
        IEnumerable<ExtendedTokenInfo> clauseTokens,
        Func<ExtendedTokenInfo, Color?>? getTokenColor = null,
        bool skipNumbering = false,
        bool indentNumbering = true,
        bool useRevisions = true)
    {
        var tokens = clauseTokens.WhereNotNull().ToList();

        var boundaryBreaksToStrip = useRevisions ? GetBoundaryParagraphBreaksToStrip(tokens) : new HashSet<ExtendedTokenInfo>();
        // The same blank-token SkipWhile is applied forwards and then on the reversed list,
        // trimming both ends while keeping the original order.
        var clauseContent = tokens
            .SkipWhile(t => IsEmpty(t, skipNumbering) && !boundaryBreaksToStrip.Contains(t))
            .ToList().EnumerateReversed()
            .SkipWhile(t => IsEmpty(t, skipNumbering) && !boundaryBreaksToStrip.Contains(t))
            .ToList().EnumerateReversed()
            .ToList();

        // Drops null runs from unsupported tokens and any leading non-Text runs such as a stray
        // Break, so content starts with text.
        return clauseContent
            .SelectMany((token, index) => GetTokenContents(token, index))
            .WhereNotNull()
            .SkipWhile(content => content is not Text);

        IEnumerable<IParagraphContent?> GetTokenContents(ExtendedTokenInfo token, int index)
        {
            var previousToken = index > 0 ? clauseContent[index - 1] : null;
            // A break right after a numbering token becomes a space, keeping the number and its
            // text on one line.
            var isParagraphBreakAfterNumbering = previousToken is { Type: TokenType.Numbering } && token.Type == TokenType.Break;
            if (isParagraphBreakAfterNumbering)
            {
                return new[] { new Text(" ") };
            }

            var color = getTokenColor?.Invoke(token);
            // Only the first token is left-trimmed, so text right after the trimmed start keeps
            // its inner spacing.
            var tokenContent = GetTokenContent(token, color, skipNumbering, trimLeadingWhitespace: index == 0, indent: indentNumbering, useRevisions: useRevisions);
            if (!boundaryBreaksToStrip.Contains(token))
            {
                return [tokenContent];
            }

            var paragraphMark = GetParagraphMark(token);
            // A marked break becomes a pilcrow plus the actual break, except at the very end,
            // where the pilcrow alone is enough.
            return index != clauseContent.Count - 1 ? [paragraphMark, tokenContent] : [paragraphMark];
        }
    }

    /// <summary>
    /// Marks inserted or deleted paragraph breaks whose direction differs from the last non-blank
    /// text. For example unchanged text then an inserted break (null against true) is marked;
    /// inserted text then an inserted break is not. Breaks before any text compare against null, so
    /// any inserted or deleted one is marked.
    /// </summary>
    private static HashSet<ExtendedTokenInfo> GetBoundaryParagraphBreaksToStrip(IReadOnlyList<ExtendedTokenInfo> tokens)
    {
        var tokensToRemove = new HashSet<ExtendedTokenInfo>();
        bool? previousOuterRevision = null;

        foreach (var token in tokens)
        {
            if (token.Type == TokenType.Text && !string.IsNullOrWhiteSpace(token.Text))
            {
                previousOuterRevision = OuterRevisionOf(token.Revision);
            }
            else if (token is { Type: TokenType.Break, Token: { BreakType: ChangeListBreakType.Paragraph } }
                     && token.Revision is Revision.Insert or Revision.Delete
                     && previousOuterRevision != OuterRevisionOf(token.Revision))
            {
                tokensToRemove.Add(token);
            }
        }

        return tokensToRemove;
    }

    /// <summary>
    /// Maps revisions to a direction: insertion-like true, deletion-like false, anything else null.
    /// </summary>
    private static bool? OuterRevisionOf(Revision? revision) => revision switch
    {
        Revision.Insert or Revision.MoveTo => true,
        Revision.Delete or Revision.MoveFrom => false,
        _ => null,
    };

    /// <summary>
    /// The revision is set only while the formatter styles the pilcrow and cleared afterwards, so
    /// the mark looks like the change but is not emitted as a tracked revision.
    /// </summary>
    private IParagraphContent GetParagraphMark(ExtendedTokenInfo token)
    {
        var paragraphMark = new Text('¶'.ToString());
        paragraphMark.SetRevision(token.Revision);
        runFormatter.Format(paragraphMark);

        paragraphMark.SetRevision(null);
        return paragraphMark;
    }

    /// <summary>
    /// A token counts as blank when its text, or its value if the text is null, is null or
    /// whitespace; numbering always counts as blank when skipNumbering is set.
    /// </summary>
    private static bool IsEmpty(ExtendedTokenInfo token, bool skipNumbering)
    {
        if (skipNumbering && token.Type == TokenType.Numbering)
        {
            return true;
        }

        return string.IsNullOrWhiteSpace(token.Text ?? token.Value);
    }

    private IParagraphContent? GetTokenContent(
        ExtendedTokenInfo token,
        Color? color = null,
        bool skipNumbering = false,
        bool trimLeadingWhitespace = false,
        bool indent = true,
        bool useRevisions = true)
    {
        var revision = useRevisions ? token.Revision : null;
        // Switches on the inner token type; any type other than text, numbering or break produces
        // null, which the caller filters out.
        IStyledRevisableContent? content = token.Token switch
        {
            { Type: TokenType.Text } textToken => new Text(
                (trimLeadingWhitespace ? textToken.Text?.TrimStart() : textToken.Text) ?? string.Empty
            ),
            { Type: TokenType.Numbering } numbering =>
                skipNumbering ? null : new Text(
                    (numbering.Value == null
                        ? null
                        : numbering.Value + (indent? "\t" : "")).NullIfEmpty() ?? string.Empty
                ).SetStyle(new Style<RunProperties> {
                    Properties = RunProperties.Empty.With(new Bold(true)),
                }),
            { Type: TokenType.Break } => new Break(),
            _ => null,
        };

        if (content == null)
        {
            return null;
        }

        // Same pattern as GetParagraphMark: the formatter sees the revision while styling, and the
        // revision is cleared before returning.
        content.SetRevision(revision);
        runFormatter.Format(content);

        if (color.HasValue)
        {
            // Shading is applied after formatting so it is added to the revision styling rather
            // than replaced by it.
            content.Style = content.Style.WithProperty(new Shd(ShadingValue.Clear, "auto", null, null, null, color.Value.ToHexRgb(false), null, null, null));
        }

        content.SetRevision(null);
        return content;
    }

    /// <summary>
    /// Builds the context line: the numbers of the section headers above the departure, outermost
    /// first, then the text of one header.
    /// </summary>
    private Paragraph GetPreviousContent(IEnumerable<ExtendedClauseInfo> contextClauses)
    {
        // Stops at the first header with no numbering, so unnumbered headers and everything nested
        // below them are left out.
        var sectionClauses = contextClauses
            .Select(GetClauseContentReverseMarkup)
            .TakeWhile(section => !section.CurrentContent.IsNullOrEmpty())
            .ToList();

        var sectionParagraphs = new List<IParagraphContent>();
        foreach (var ((paragraphContent, currentContent, _), index) in sectionClauses.SelectWithIndex())
        {
            // A header number is dropped when the next one extends it, so for "1." followed by
            // "1.2" only "1.2" is printed.
            var shouldTakeParagraph = index == sectionClauses.Count - 1 ||
                sectionClauses[index + 1].CurrentContent is { } nextContent &&
                !nextContent.StartsWithIgnoringCase(currentContent);

            if (shouldTakeParagraph) sectionParagraphs.AddRange(paragraphContent);
        }

        // Takes the second header when there are two or more, else the first; with no headers the
        // default tuple has null tokens, which become an empty list.
        var lastClause = sectionClauses.Take(2).LastOrDefault().SortedTokens.EmptyIfNull();
        var lastClauseParagraphContent = GetClauseContent(lastClause, skipNumbering: true).OfType<Text>().ToList();
        // Outside full mode the header text is cut to 20 words.
        var lastClauseParagraphContentAddition = fullClauseText
            ? lastClauseParagraphContent
            : lastClauseParagraphContent.TruncateWords(20);
        var content = sectionParagraphs
            .Concat(new IParagraphContent[] { new Text(" ") })
            .Concat(lastClauseParagraphContentAddition);

        return new Paragraph(content);
    }

    /// <summary>
    /// Returns the rendered numbering runs, the numbering string used for prefix comparison and all
    /// of the clause's tokens.
    /// </summary>
    private (IList<IParagraphContent> Content, string CurrentContent, List<ExtendedTokenInfo> SortedTokens) GetClauseContentReverseMarkup(ExtendedClauseInfo clause)
    {
        var selectedClauseTokens = clause.Tokens.Where(t => t is { Type: TokenType.Numbering, Value: not null }).ToList();
        var paragraphContent = GetClauseContent(selectedClauseTokens, indentNumbering: false).ToList();

        // The comparison string prefers the non-deleted numbering, but if all numbering is deleted
        // the old values are used so a deleted number still yields text.
        var nonDeletedTokens = selectedClauseTokens.Where(t => t.Revision is not Revision.Delete).ToList();
        if (nonDeletedTokens.Count > 0)
        {
            selectedClauseTokens = nonDeletedTokens;
        }
        var currentContent = selectedClauseTokens.Select(t => t.Value ?? string.Empty).StringConcat();
        return (paragraphContent, currentContent, clause.Tokens.ToList());
    }

    /// <summary>
    /// Walks from the given clause id up through parents, keeping only section headers; the walk
    /// ends at a clause with no parent or an id missing from clausesById.
    /// </summary>
    private List<ExtendedClauseInfo> GetContextClauses(int? paragraphIndex)
    {
        var contextClauses = new List<ExtendedClauseInfo>();

        while (paragraphIndex.HasValue)
        {
            var clause = clausesById.ValueOrDefault(paragraphIndex.Value);
            if (clause is not null && clause.ClauseType.HasFlag(ClauseType.SectionHeader))
            {
                contextClauses.Add(clause);
            }

            paragraphIndex = clause?.ParentClauseId;
        }

        return contextClauses;
    }

    /// <summary>
    /// Unknown token ids and tokens without comments both yield an empty sequence.
    /// </summary>
    private IEnumerable<string> GetCommentIdsOfToken(string tokenId)
    {
        return tokensById
            .ValueOrDefault(tokenId)
            ?.CommentIds
            .EmptyIfNull()
            ?? Enumerable.Empty<string>();
    }
}
