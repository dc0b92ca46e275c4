/*
 * Builds the document's comment collection from the comments part. Each comment element becomes a
 * Comment with its parsed blocks, author, date and optional background, and is also keyed by the
 * para id of its last paragraph. When the extended comments part exists, its entries are matched
 * on that para id to add parent links and done flags to a CommentMap. The body is then walked in
 * document order, skipping mc:Fallback branches, to turn comment markers into character offsets.
 * Positions are built from those offsets, and CommentBalance checks the finished collection. Most
 * read failures are caught, added to the shared diagnostics list, and the item is skipped.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using Comment = Lornetec.Docx.Layout.Model.Comment;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Loads comments and collects threads.
/// </summary>
internal static partial class CommentStoryLoader
{
    /// <summary>
    /// Namespace used to recognise mc:AlternateContent and its mc:Fallback child while walking the
    /// body.
    /// </summary>
    private const string MarkupCompatibility = "http://schemas.openxmlformats.org/markup-compatibility/2006";

    /// <summary>
    /// One commentsEx entry: the parent para id it names and whether it is marked done.
    /// </summary>
    private readonly record struct CommentEx(string ParentParaId, bool Done);

    /// <summary>
    /// Returns null when there is no comments part or no comment element could be catalogued.
    /// Otherwise the collection keeps the comment order of comments.xml. parseCommentBlocks is
    /// called once per catalogued comment, with its element and id.
    /// </summary>
    [SuppressMessage("Maintainability", "CA1502", Justification = "Three story shapes: missing part, comments present, and no legacy comments but extended.")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static CommentCollection? Load(MainDocumentPart main, Body body, StyleResolver styleResolver, List<Diagnostic> diagnostics, Func<OpenXmlElement, string, IReadOnlyList<DocumentBlock>> parseCommentBlocks)
    {
        if (main.WordprocessingCommentsPart is null)
        {
            return null;
        }

        var commentsRoot = RootOf(main.WordprocessingCommentsPart, "comments.xml", diagnostics);
        var commentRecords = ReadComments(commentsRoot, diagnostics, parseCommentBlocks);
        if (commentRecords.Count == 0)
        {
            // The count covers every w:comment child, so the message reports how many were present
            // even though all were skipped, for example for lacking an id.
            diagnostics.Add(new Diagnostic(DiagnosticSeverity.Info, DiagnosticCode.Unsupported,
                $"{commentsRoot.ChildElements.Count(IsComment)} comment element(s) in comments.xml could not be catalogued."));
            return null;
        }

        var map = new CommentMap();
        // commentRecords and orderedComments share indexes, which the loop below relies on to pair
        // a comment with its terminal para id.
        var orderedComments = commentRecords.Select(c => c.comment).ToList();
        if (main.WordprocessingCommentsExPart is { } commentsExPart)
        {
            var extended = ReadExtended(RootOf(commentsExPart, "commentsEx.xml", diagnostics));
            // commentsEx is keyed by the para id of each comment's final paragraph.
            for (var index = 0; index < commentRecords.Count; index++)
            {
                var parentParaId = commentRecords[index].terminalParaId;
                // Comments whose last paragraph has no para id, or whose para id has no commentsEx
                // entry, get neither a parent nor a resolution.
                if (parentParaId is null || !extended.TryGetValue(parentParaId, out var commentEx))
                {
                    continue;
                }

                // The map returned by each With call replaces map, so the second call builds on
                // the first.
                map = map.WithParent(orderedComments[index].Id, commentEx.ParentParaId);
                map = map.WithResolution(orderedComments[index].Id, commentEx.Done);
            }
        }

        Dictionary<string, int> starts;
        Dictionary<string, int> ends;
        (starts, ends) = WalkBody(body, orderedComments, diagnostics);
        var positions = BuildPositions(starts, ends, orderedComments);
        var collection = new CommentCollection(orderedComments, positions, map);
        CommentBalance.Validate(collection, diagnostics);
        return collection;
    }

    /// <summary>
    /// Loads the part stream into an XDocument and converts its root with AsElement. When there is
    /// no root, the part's RootElement is used instead. When loading throws, the message is logged
    /// under the given name and RootElement is returned.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static OpenXmlElement RootOf(OpenXmlPart part, string name, List<Diagnostic> diagnostics)
    {
        try
        {
            return XDocument.Load(part.GetStream(), LoadOptions.None).Root?.AsElement() ?? part.RootElement!;
        }
        catch (Exception exception)
        {
            diagnostics.Add(new Diagnostic(DiagnosticSeverity.Info, DiagnosticCode.Unsupported, $"{name} was not well-formed: {exception.Message}"));
            return part.RootElement!;
        }
    }

    /// <summary>
    /// Makes two passes over the w:comment children. The first pass collects a background for each
    /// id whose element has an attribute with local name shd; the second builds the records. A
    /// failure adds an Info diagnostic for that element and moves on, so one bad comment does not
    /// drop the rest.
    /// </summary>
    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Documented diagnostic-preserving fallback.")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static List<(Comment comment, string? terminalParaId)> ReadComments(OpenXmlElement root, List<Diagnostic> diagnostics, Func<OpenXmlElement, string, IReadOnlyList<DocumentBlock>> parseCommentBlocks)
    {
        var commentBackgrounds = new Dictionary<string, RgbColor>(StringComparer.Ordinal);
        var commentBackgroundCandidates = root.ChildElements.Where(IsComment)
            .Where(commentElement => commentElement.GetAttributes().Any(attribute => attribute.LocalName == "shd"))
            .ToArray();
        foreach (var commentElement in commentBackgroundCandidates)
        {
            try
            {
                var properties = ParsedProperties.Of(commentElement);
                if (properties.Id is { } id && properties.Background is { } background)
                {
                    // A later element with the same id replaces an earlier one's background.
                    commentBackgrounds[id] = background;
                }
            }
            catch (Exception exception)
            {
                diagnostics.Add(new Diagnostic(DiagnosticSeverity.Info, DiagnosticCode.Unsupported,
                    $"Comment formatting was not read: {exception.Message}", element: commentElement));
            }
        }

        var comments = new List<(Comment comment, string? terminalParaId)>();
        foreach (var commentElement in root.ChildElements.Where(IsComment))
        {
            try
            {
                var properties = ParsedProperties.Of(commentElement);
                // Comments without an id are skipped with no diagnostic.
                if (properties.Id is not { } id)
                {
                    continue;
                }

                var author = properties.Author ?? string.Empty;
                var dateString = properties.Values.GetValueOrDefault("date");
                // A missing date attribute gives a null string, which TryParseExact rejects, so
                // the date is null. The same happens for text matching none of the three formats,
                // such as a date with no time part.
                DateTimeOffset? date = DateTimeOffset.TryParseExact(dateString, ["O", "yyyy-MM-ddTHH:mm:ssK", "yyyy-MM-ddTHH:mm:ssZ"],
                        System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var parsedDate)
                    ? parsedDate : null;

                // Only comments found in the first pass get default properties, and those hold
                // just the background.
                var commentDefaults = commentBackgrounds.TryGetValue(id, out var background) ? new ParsedProperties { Background = background } : null;
                var blocks = parseCommentBlocks(commentElement, id);
                comments.Add((new Comment(id, author, date, blocks, commentDefaults), LastParaIdOf(commentElement)));
            }
            catch (Exception exception)
            {
                diagnostics.Add(new Diagnostic(DiagnosticSeverity.Info, DiagnosticCode.Unsupported,
                    $"Could not catalogue a comment: {exception.Message}", element: commentElement));
            }
        }

        return comments;
    }

    /// <summary>
    /// Reads the paraId attribute in the Xmlns.CommentMarkup namespace from each paragraph
    /// descendant in document order and returns the last one found. A paragraph without it yields a
    /// default attribute whose Value is null, so it is passed over. Returns null when no paragraph
    /// has one.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string? LastParaIdOf(OpenXmlElement comment)
    {
        // The final <w:p w14:paraId="…"/> is the key commentsEx pairs on; for a multi-paragraph
        // comment that's the last one, not the first.
        var paragraphs = comment.Descendants<Paragraph>().ToList();
        return paragraphs.Select(paragraph => paragraph.GetAttributes().FirstOrDefault(attribute =>
                attribute.LocalName == "paraId" && attribute.NamespaceUri == Xmlns.CommentMarkup)
            .Value).LastOrDefault(value => value is not null);
    }

    /// <summary>
    /// Maps paraId to an entry for each Xmlns.CommentMarkup2012 child that has both paraId and a
    /// parent para id. Children missing either, or whose properties fail to parse, are skipped
    /// without a diagnostic. A repeated paraId keeps the last entry.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Documented diagnostic-preserving fallback.")]
    private static Dictionary<string, CommentEx> ReadExtended(OpenXmlElement root)
    {
        var map = new Dictionary<string, CommentEx>(StringComparer.Ordinal);
        foreach (var element in root.ChildElements.Where(child => child.NamespaceUri == Xmlns.CommentMarkup2012))
        {
            try
            {
                var properties = ParsedProperties.Of(element);
                if (properties.ParaId is not { } paraId || properties.ParentParaId is not { } parentParaId)
                {
                    continue;
                }

                // done counts only as 1, true or on; a missing value is treated as 0, giving
                // false.
                map[paraId] = new CommentEx(parentParaId, (properties.Values.GetValueOrDefault("done") ?? "0") is "1" or "true" or "on");
            }
            catch
            {
                continue;
            }
        }

        return map;
    }

    /// <summary>
    /// index is a running character offset through the body. Text adds its length; tabs, carriage
    /// returns, breaks and no-break hyphens add one each; comment references add a per-author
    /// amount. For example, text "Hi" then a tab puts the next marker at 3. Each marker stores the
    /// offset reached before its own element advances it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static (Dictionary<string, int> starts, Dictionary<string, int> ends) WalkBody(Body body, IReadOnlyList<Comment> orderedComments, List<Diagnostic> diagnostics)
    {
        var starts = new Dictionary<string, int>(StringComparer.Ordinal);
        var ends = new Dictionary<string, int>(StringComparer.Ordinal);
        var commentIdSet = orderedComments.Select(comment => comment.Id).ToHashSet(StringComparer.Ordinal);
        // Gives each distinct author a slot in order of first reference. Count is read before
        // insertion, so the first author gets 0 and the second 1, capped at
        // UnknownAuthorSlotCount.
        var authorSlots = new Dictionary<string, int>();
        var index = 0;

        // ToArray runs the lazy walk to completion before any element is handled.
        foreach (var element in DescendantsOutsideFallback(body).ToArray())
        {
            void Record(OpenXmlElement commentElement)
            {
                try
                {
                    var properties = ParsedProperties.Of(commentElement);
                    if (properties.Id is not { } id)
                    {
                        return;
                    }

                    if (!commentIdSet.Contains(id))
                    {
                        diagnostics.Add(new Diagnostic(DiagnosticSeverity.Info, DiagnosticCode.Unsupported,
                            $"Comment marker id {id} has no comments.xml entry.", element: commentElement));
                        return;
                    }

                    // Any marker other than commentRangeStart, including a commentReference, is
                    // stored in ends. A later marker for the same id overwrites the earlier
                    // offset.
                    if (commentElement.LocalName == "commentRangeStart")
                    {
                        starts[id] = index;
                    }
                    else
                    {
                        ends[id] = index;
                    }
                }
                catch (Exception exception)
                {
                    diagnostics.Add(new Diagnostic(DiagnosticSeverity.Info, DiagnosticCode.Unsupported,
                        $"Comment marker was not read: {exception.Message}", element: commentElement));
                }
            }

            switch (element)
            {
                case CommentRangeStart:
                case CommentRangeEnd:
                    Record(element);
                    break;

                case CommentReference:
                    Record(element);
                    var referenceId = new ParsedProperties(element).Id;
                    // The author comes from the last comment with the reference id. When none
                    // matches, the empty-string author takes a slot of its own.
                    index += AllocateSlot(orderedComments.LastOrDefault(comment => comment.Id == referenceId)?.Author ?? string.Empty);
                    break;

                case TabChar or CarriageReturn or Break:
                    index += 1;
                    break;

                case Text run:
                    index += run.Text!.Length;
                    break;

                case NoBreakHyphen:
                    index += 1;
                    break;
            }
        }

        return (starts, ends);

        int AllocateSlot(string author)
        {
            if (!authorSlots.TryGetValue(author, out var slot))
            {
                // Example: with both slots below CommentPlacementPositions.Within, the first
                // author's references add 1 and the second's add 2. A slot at or above Within adds
                // nothing.
                slot = Math.Min(authorSlots.Count, CommentPlacementPositions.UnknownAuthorSlotCount);
                authorSlots[author] = slot;
            }

            return slot < CommentPlacementPositions.Within ? 1 + slot : 0;
        }
    }

    /// <summary>
    /// Yields the descendants of root, excluding root itself, in document pre-order using an
    /// explicit stack rather than recursion. Under each mc:AlternateContent it leaves out a
    /// mc:Fallback child and everything beneath it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static IEnumerable<OpenXmlElement> DescendantsOutsideFallback(OpenXmlElement root)
    {
        // One scratch list is reused by every PushChildren call. Each call empties it and moves
        // its contents onto the stack before returning.
        var children = new List<OpenXmlElement>();
        var stack = new Stack<OpenXmlElement>();
        stack.Push(root);
        while (stack.Count > 0)
        {
            var element = stack.Pop();
            if (element != root)
            {
                yield return element;
            }

            PushChildren(element);
        }

        void PushChildren(OpenXmlElement parent)
        {
            children.Clear();
            var skipFallback = parent.LocalName == "AlternateContent" && parent.NamespaceUri == MarkupCompatibility;
            foreach (var child in parent.ChildElements)
            {
                if (skipFallback && child.LocalName == "Fallback" && child.NamespaceUri == MarkupCompatibility)
                {
                    // Clearing the flag means only the first Fallback child of an AlternateContent
                    // is left out.
                    skipFallback = false;
                    continue;
                }

                children.Add(child);
            }

            // Pushing in reverse makes the first child pop first, keeping document order.
            for (var position = children.Count - 1; position >= 0; position--)
            {
                stack.Push(children[position]);
            }
        }
    }
}
