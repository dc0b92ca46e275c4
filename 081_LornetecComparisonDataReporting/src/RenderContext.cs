/*
 * Builds the lookup state that report rendering reads from one comparison result. It holds tokens
 * by id, their reading order, child-to-parent links, move details and comments for the chosen
 * view, and every token id touched by an operation. Instances come only from Create. After that,
 * callers use the instance to climb token ancestry, number comments, queue entries once each, and
 * test whether a cross-reference entry shows the same edit as the heading it links to. Several
 * results are built lazily and cached, and no cache is ever cleared, so they assume the token and
 * operation lists do not change after Create.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lornetec.ComparisonData.Reporting.Model;

namespace Lornetec.ComparisonData.Reporting
{

    internal sealed class RenderContext
    {
        private readonly List<ReportToken> _inlineTokens;

        private readonly List<ReportOperation> _operations;

        /// <summary>
        /// Null until BookmarksByLabel first runs, then reused for every later lookup.
        /// </summary>
        private Dictionary<string, ReportToken> _bookmarksByLabel;

        /// <summary>
        /// Null until EditSignaturesByParagraph first runs; maps a paragraph id to the joined
        /// signatures of its edits.
        /// </summary>
        private Dictionary<string, string> _editSignaturesByParagraph;

        private readonly Dictionary<string, ReportToken> _tokenMap;

        /// <summary>
        /// Position of each token in the inline list; if an id appears twice, the later index wins.
        /// </summary>
        private readonly Dictionary<string, int> _readingOrder;

        /// <summary>
        /// Filled on demand by CommentNumber, so numbers follow first-request order rather than
        /// document order.
        /// </summary>
        private readonly Dictionary<string, int> _commentNumbers = new Dictionary<string, int>();

        /// <summary>
        /// Child token id to parent token id, built by BuildParentMap.
        /// </summary>
        private readonly Dictionary<string, string> _parentMap;

        private readonly Dictionary<string, ReportMoveOperationDetails> _moveDetailsMap;

        private readonly List<ReportCommentDetails> _comments;

        private readonly ISet<string> _operationTokenIds;

        /// <summary>
        /// Null means no filtering at all, which Create sets when IncludeAll is on.
        /// </summary>
        private readonly ISet<string> _visibleOperationIds;

        private readonly string _title;

        private readonly Dictionary<string, bool> _headingEditCache = new Dictionary<string, bool>();

        private readonly Dictionary<string, string> _frameKeyCache = new Dictionary<string, string>();

        /// <summary>
        /// Entries are taken in the order they were requested.
        /// </summary>
        private readonly List<string> _requestedEntries = new List<string>();

        /// <summary>
        /// Remembers every key ever requested, so a key already taken from the queue is not queued
        /// again.
        /// </summary>
        private readonly HashSet<string> _requestedEntrySet = new HashSet<string>();

        private readonly string _scope;

        public Dictionary<string, ReportToken> TokenMap => _tokenMap;

        public Dictionary<string, int> ReadingOrder => _readingOrder;

        public Dictionary<string, string> ParentMap => _parentMap;

        public Dictionary<string, ReportMoveOperationDetails> MoveDetailsMap => _moveDetailsMap;

        public List<ReportCommentDetails> Comments => _comments;

        public ISet<string> OperationTokenIds => _operationTokenIds;

        public ISet<string> VisibleOperationIds => _visibleOperationIds;

        public string Title => _title;

        public string Scope => _scope;

        private RenderContext(List<ReportToken> inlineTokens, List<ReportOperation> operations, Dictionary<string, ReportToken> tokenMap, Dictionary<string, int> readingOrder, Dictionary<string, string> parentMap, Dictionary<string, ReportMoveOperationDetails> moveDetailsMap, List<ReportCommentDetails> comments, ISet<string> operationTokenIds, ISet<string> visibleOperationIds, string title, string scope)
        {
            _inlineTokens = inlineTokens;
            _operations = operations;
            _tokenMap = tokenMap;
            _readingOrder = readingOrder;
            _parentMap = parentMap;
            _moveDetailsMap = moveDetailsMap;
            _comments = comments;
            _operationTokenIds = operationTokenIds;
            _visibleOperationIds = visibleOperationIds;
            _title = title;
            _scope = scope;
        }

        /// <summary>
        /// With no visible set, nothing is filtered; otherwise an operation is filtered when its id
        /// is missing from the set.
        /// </summary>
        public bool IsFiltered(ReportOperation op)
        {
            return VisibleOperationIds != null && !VisibleOperationIds.Contains(op.Id);
        }

        /// <summary>
        /// Only the exact string "sideBySide" selects the side-by-side move and comment lists; any
        /// other value, including null, selects the inline ones. Tokens always come from the inline
        /// list. Moves with a null or empty id are dropped, and a repeated id keeps the last entry.
        /// Scope is "all" when IncludeAll is set and "filtered" otherwise.
        /// </summary>
        public static RenderContext Create(ReportComparisonData data, string comparisonContext, List<ReportOperation> operations, AiRedlineOptions options)
        {
            List<ReportToken> inlineTokens = data.DocumentTokens.Inline;
            Dictionary<string, ReportMoveOperationDetails> moveDetails = new Dictionary<string, ReportMoveOperationDetails>();
            foreach (ReportMoveOperationDetails item in ((comparisonContext == "sideBySide") ? data.MoveOperationDetails.SideBySide : data.MoveOperationDetails.Inline))
            {
                if (!string.IsNullOrEmpty(item.Id))
                {
                    moveDetails[item.Id] = item;
                }
            }
            return new RenderContext(inlineTokens, operations, BuildTokenMap(inlineTokens), BuildReadingOrder(inlineTokens), BuildParentMap(inlineTokens), moveDetails, (comparisonContext == "sideBySide") ? data.CommentDetails.SideBySide : data.CommentDetails.Inline, CollectOperationTokenIds(operations, moveDetails), options.IncludeAll ? null : options.VisibleOperationIds, options.Title, options.IncludeAll ? "all" : "filtered");
        }

        /// <summary>
        /// Null operations or operations without a TokenId add nothing. Move parts and their
        /// sub-operations are read without null checks.
        /// </summary>
        private static ISet<string> CollectOperationTokenIds(List<ReportOperation> operations, Dictionary<string, ReportMoveOperationDetails> moveDetails)
        {
            HashSet<string> tokenIds = new HashSet<string>();
            foreach (ReportOperation operation in operations)
            {
                AddTokenIds(tokenIds, operation?.TokenId);
            }
            foreach (ReportMoveOperationDetails details in moveDetails.Values)
            {
                foreach (ReportMovePart part in details.Parts)
                {
                    AddTokenIds(tokenIds, part.TokenId);
                    foreach (ReportSubOperation subOperation in part.SubOperations)
                    {
                        AddTokenIds(tokenIds, subOperation.TokenId);
                    }
                }
            }
            return tokenIds;
        }

        /// <summary>
        /// Adds each non-empty id among Original, Modified and RawString; the set drops duplicates.
        /// </summary>
        private static void AddTokenIds(HashSet<string> ids, ReportTokenId tokenId)
        {
            if (tokenId != null)
            {
                if (!string.IsNullOrEmpty(tokenId.Original))
                {
                    ids.Add(tokenId.Original);
                }
                if (!string.IsNullOrEmpty(tokenId.Modified))
                {
                    ids.Add(tokenId.Modified);
                }
                if (!string.IsNullOrEmpty(tokenId.RawString))
                {
                    ids.Add(tokenId.RawString);
                }
            }
        }

        /// <summary>
        /// A repeated token id keeps the last token in the list.
        /// </summary>
        private static Dictionary<string, ReportToken> BuildTokenMap(List<ReportToken> tokens)
        {
            Dictionary<string, ReportToken> tokenMap = new Dictionary<string, ReportToken>();
            foreach (ReportToken token in tokens)
            {
                tokenMap[token.Id] = token;
            }
            return tokenMap;
        }

        private static Dictionary<string, int> BuildReadingOrder(List<ReportToken> tokens)
        {
            Dictionary<string, int> readingOrder = new Dictionary<string, int>();
            for (int i = 0; i < tokens.Count; i++)
            {
                readingOrder[tokens[i].Id] = i;
            }
            return readingOrder;
        }

        /// <summary>
        /// The second pass depends on the first pass being complete. The first pass maps each child
        /// to the first non-anchor token that lists it. Comment anchors never become parents.
        /// </summary>
        private static Dictionary<string, string> BuildParentMap(List<ReportToken> tokens)
        {
            Dictionary<string, string> parentMap = new Dictionary<string, string>();
            foreach (ReportToken parent in tokens)
            {
                if (parent.ChildTokenIds == null || parent.Kind == "comment-anchor")
                {
                    continue;
                }
                foreach (string childTokenId in parent.ChildTokenIds)
                {
                    if (!string.IsNullOrEmpty(childTokenId) && !parentMap.ContainsKey(childTokenId))
                    {
                        parentMap[childTokenId] = parent.Id;
                    }
                }
            }
            // A comment anchor with no parent yet borrows the parent of its last non-empty child.
            // For example, an anchor with children [x, ""] whose child x sits under paragraph P
            // gets P as its parent.
            foreach (ReportToken anchor in tokens)
            {
                if (anchor.Kind != "comment-anchor" || parentMap.ContainsKey(anchor.Id))
                {
                    continue;
                }
                string key = LastChildId(anchor);
                if (key != null && parentMap.TryGetValue(key, out var parentId))
                {
                    parentMap[anchor.Id] = parentId;
                }
            }
            return parentMap;
        }

        /// <summary>
        /// Scans from the end and skips null or empty entries; returns null when the list is
        /// missing or holds only empty ids.
        /// </summary>
        private static string LastChildId(ReportToken token)
        {
            List<string> childTokenIds = token.ChildTokenIds;
            int i = (childTokenIds?.Count ?? 0) - 1;
            while (i >= 0)
            {
                if (string.IsNullOrEmpty(childTokenIds[i]))
                {
                    i--;
                    continue;
                }
                return childTokenIds[i];
            }
            return null;
        }

        public void RequestEntry(string entryKey)
        {
            if (_requestedEntrySet.Add(entryKey))
            {
                _requestedEntries.Add(entryKey);
            }
        }

        /// <summary>
        /// Returns false with an empty string when nothing is queued. Removing from the front
        /// shifts the remaining list on each take.
        /// </summary>
        public bool TryTakeRequestedEntry(out string entryKey)
        {
            if (_requestedEntries.Count == 0)
            {
                entryKey = string.Empty;
                return false;
            }
            entryKey = _requestedEntries[0];
            _requestedEntries.RemoveAt(0);
            return true;
        }

        /// <summary>
        /// Tokens that are not inline frame containers are keyed by their own id. A frame container
        /// normally maps to itself, because it is usually the recorded parent of its first child.
        /// If an earlier frame container already claimed that child, both share the earlier one's
        /// id. For example, if outer frame F and inner frame G both list c first, G's key is F.
        /// Results for frame containers are cached by token id.
        /// </summary>
        public string FrameKey(ReportToken token)
        {
            if (!AiRedlineTokenMarkers.IsInlineFrameContainer(token))
            {
                return token.Id;
            }
            if (_frameKeyCache.TryGetValue(token.Id, out var cachedKey))
            {
                return cachedKey;
            }
            string frameKey = token.Id;
            List<string> childTokenIds = token.ChildTokenIds;
            string key = (childTokenIds != null && childTokenIds.Count > 0) ? childTokenIds[0] : null;
            if (!string.IsNullOrEmpty(key) && ParentMap.TryGetValue(key, out var parentId))
            {
                ReportToken parent = Resolve(parentId);
                if (parent != null && AiRedlineTokenMarkers.IsInlineFrameContainer(parent))
                {
                    frameKey = parentId;
                }
            }
            _frameKeyCache[token.Id] = frameKey;
            return frameKey;
        }

        /// <summary>
        /// The first request for an id gets the current count plus one, so distinct ids are
        /// numbered 1, 2, 3 in request order and repeats keep their number.
        /// </summary>
        public int CommentNumber(string commentId)
        {
            if (!_commentNumbers.TryGetValue(commentId, out var number))
            {
                number = _commentNumbers.Count + 1;
                _commentNumbers[commentId] = number;
            }
            return number;
        }

        /// <summary>
        /// Returns null for a null id or an id not in the inline token map.
        /// </summary>
        public ReportToken Resolve(string id)
        {
            if (id == null || !TokenMap.TryGetValue(id, out var token))
            {
                return null;
            }
            return token;
        }

        private ReportToken ParentOf(ReportToken token)
        {
            if (!ParentMap.TryGetValue(token.Id, out var parentId))
            {
                return null;
            }
            return Resolve(parentId);
        }

        /// <summary>
        /// The climb starts at the token itself or its parent and collects only stack containers.
        /// It stops after 64 steps, so a cycle in the parent map cannot loop forever. The outermost
        /// container collected must be a root stack container, or the shared empty path is
        /// returned. The list is then reversed into root-first order.
        /// </summary>
        public IReadOnlyList<ReportToken> ContainerPath(ReportToken token, bool includeSelf)
        {
            ReportToken container = ((token == null || includeSelf) ? token : ParentOf(token));
            if (container == null)
            {
                return AiRedlineTokenMarkers.EmptyContainerPath;
            }
            List<ReportToken> path = new List<ReportToken>();
            for (int i = 0; container != null && i < 64; container = ParentOf(container), i++)
            {
                if (AiRedlineTokenMarkers.IsStackContainer(container))
                {
                    path.Add(container);
                }
            }
            if (path.Count == 0 || !AiRedlineTokenMarkers.IsRootStackContainer(path[path.Count - 1]))
            {
                return AiRedlineTokenMarkers.EmptyContainerPath;
            }
            path.Reverse();
            return path;
        }

        /// <summary>
        /// Finds the nearest paragraph at or above the token, climbing at most 64 levels. A
        /// cross-reference field above it discards that paragraph, and a later paragraph further up
        /// can replace it. For example, a token in P1 inside field F inside P2 yields P2.
        /// </summary>
        public string ParagraphIdOf(ReportToken token)
        {
            ReportToken current = token;
            string result = null;
            for (int i = 0; current != null && i < 64; current = ParentOf(current), i++)
            {
                if (result == null && current.Kind == "paragraph")
                {
                    result = current.Id;
                }
                else if (AiRedlineTokenMarkers.IsCrossReferenceField(current))
                {
                    result = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Labels are compared case-insensitively, empty labels are skipped, and the first bookmark
        /// listed for a label wins.
        /// </summary>
        private Dictionary<string, ReportToken> BookmarksByLabel()
        {
            if (_bookmarksByLabel != null)
            {
                return _bookmarksByLabel;
            }
            _bookmarksByLabel = new Dictionary<string, ReportToken>(StringComparer.OrdinalIgnoreCase);
            foreach (ReportToken token in _inlineTokens)
            {
                if (token.Kind == "bookmark" && !string.IsNullOrEmpty(token.Label) && !_bookmarksByLabel.ContainsKey(token.Label))
                {
                    _bookmarksByLabel[token.Label] = token;
                }
            }
            return _bookmarksByLabel;
        }

        /// <summary>
        /// Returns false when the document has no bookmarks or the target is empty. Otherwise it
        /// returns true when the normalized target matches no bookmark. For example, a target of
        /// "Intro" in quotes finds a bookmark labelled intro.
        /// </summary>
        public bool IsBrokenTarget(string target)
        {
            Dictionary<string, ReportToken> bookmarksByLabel = BookmarksByLabel();
            return bookmarksByLabel.Count > 0 && !string.IsNullOrEmpty(target) && !bookmarksByLabel.ContainsKey(NormalizeBookmarkName(target));
        }

        /// <summary>
        /// A null id returns false without being cached; other results are cached per paragraph id.
        /// </summary>
        public bool ReflectsHeadingEdit(string entryParagraphId)
        {
            if (entryParagraphId == null)
            {
                return false;
            }
            if (!_headingEditCache.TryGetValue(entryParagraphId, out var reflects))
            {
                reflects = ComputeReflectsHeadingEdit(entryParagraphId);
                _headingEditCache[entryParagraphId] = reflects;
            }
            return reflects;
        }

        /// <summary>
        /// Returns true only when four things hold. The paragraph has a non-empty edit signature,
        /// and its first internal link or page reference names a known bookmark. That bookmark must
        /// lie in a different paragraph, and that paragraph's signature must be exactly equal. For
        /// example, "-Old+New" in both paragraphs gives true.
        /// </summary>
        private bool ComputeReflectsHeadingEdit(string paragraphId)
        {
            Dictionary<string, string> signaturesByParagraph = EditSignaturesByParagraph();
            if (!signaturesByParagraph.TryGetValue(paragraphId, out var signature) || signature.Length == 0)
            {
                return false;
            }
            string linkTarget = FindInternalLinkTarget(paragraphId);
            if (linkTarget == null || !BookmarksByLabel().TryGetValue(NormalizeBookmarkName(linkTarget), out var bookmark))
            {
                return false;
            }
            string bookmarkParagraphId = ParagraphIdOf(bookmark);
            if (bookmarkParagraphId != null && bookmarkParagraphId != paragraphId && signaturesByParagraph.TryGetValue(bookmarkParagraphId, out var bookmarkSignature))
            {
                return bookmarkSignature == signature;
            }
            return false;
        }

        /// <summary>
        /// Depth-first search in document order. Children are pushed in reverse so the first child
        /// is popped first. The visited set skips repeated ids, and unknown ids are ignored.
        /// </summary>
        private string FindInternalLinkTarget(string rootId)
        {
            HashSet<string> visited = new HashSet<string>();
            Stack<string> stack = new Stack<string>();
            stack.Push(rootId);
            while (stack.Count > 0)
            {
                ReportToken token = Resolve(stack.Pop());
                if (token == null || !visited.Add(token.Id))
                {
                    continue;
                }
                if ((token.Kind == "hyperlink-internal" || token.Kind == "page-reference") && !string.IsNullOrEmpty(token.Link))
                {
                    return token.Link;
                }
                if (token.ChildTokenIds != null)
                {
                    for (int i = token.ChildTokenIds.Count - 1; i >= 0; i--)
                    {
                        stack.Push(token.ChildTokenIds[i]);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Signatures are joined per paragraph in operation-list order. Operations of other kinds,
        /// those whose token is in or under a page-number, page-count or page-reference token, and
        /// those with no paragraph are left out.
        /// </summary>
        private Dictionary<string, string> EditSignaturesByParagraph()
        {
            if (_editSignaturesByParagraph != null)
            {
                return _editSignaturesByParagraph;
            }
            Dictionary<string, StringBuilder> builders = new Dictionary<string, StringBuilder>();
            foreach (ReportOperation operation in _operations)
            {
                string signature = EditSignature(operation);
                if (signature == null)
                {
                    continue;
                }
                // The modified token is preferred; the original is used when the modified one does
                // not resolve.
                ReportToken token = Resolve(operation.TokenId?.Modified) ?? Resolve(operation.TokenId?.Original);
                if (IsInPageField(token))
                {
                    continue;
                }
                string paragraphId = ParagraphIdOf(token);
                if (paragraphId != null)
                {
                    if (!builders.TryGetValue(paragraphId, out var builder))
                    {
                        builder = new StringBuilder();
                        builders[paragraphId] = builder;
                    }
                    builder.Append(signature);
                }
            }
            _editSignaturesByParagraph = new Dictionary<string, string>();
            foreach (KeyValuePair<string, StringBuilder> entry in builders)
            {
                _editSignaturesByParagraph[entry.Key] = entry.Value.ToString();
            }
            return _editSignaturesByParagraph;
        }

        /// <summary>
        /// The token itself counts only when it is a page-number or page-count token. Its ancestors
        /// also count when they are page-reference tokens, checked up to 64 levels.
        /// </summary>
        private bool IsInPageField(ReportToken token)
        {
            if (token == null)
            {
                return false;
            }
            if (token.Kind == "page-number" || token.Kind == "page-count")
            {
                return true;
            }
            ReportToken ancestor = ParentOf(token);
            for (int i = 0; ancestor != null && i < 64; ancestor = ParentOf(ancestor), i++)
            {
                if (ancestor.Kind == "page-number" || ancestor.Kind == "page-count" || ancestor.Kind == "page-reference")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The signature is "-old" for a deletion, "+new" for an insertion, and "-old+new" for a
        /// replacement or modification; any other kind returns null and is skipped.
        /// </summary>
        private string EditSignature(ReportOperation operation)
        {
            return operation.Kind switch
            {
                "deletion" => "-" + TokenText(Resolve(operation.TokenId?.Original)),
                "insertion" => "+" + TokenText(Resolve(operation.TokenId?.Modified)),
                "replacement" or "modification" => "-" + TokenText(Resolve(operation.TokenId?.Original)) + "+" + TokenText(Resolve(operation.TokenId?.Modified)),
                _ => null,
            };
        }

        /// <summary>
        /// Uses the token's Value, falls back to its Kind, and returns empty for an unresolved
        /// token.
        /// </summary>
        private static string TokenText(ReportToken token)
        {
            return token == null ? string.Empty : token.Value ?? token.Kind;
        }

        /// <summary>
        /// Trims the name and strips one pair of surrounding double quotes. Text inside the quotes
        /// is not trimmed again. A lone quote, or anything shorter than two characters, is returned
        /// trimmed.
        /// </summary>
        private static string NormalizeBookmarkName(string name)
        {
            string trimmed = name.Trim();
            if (trimmed.Length < 2 || trimmed[0] != '"' || trimmed[trimmed.Length - 1] != '"')
            {
                return trimmed;
            }
            return trimmed.Substring(1, trimmed.Length - 2);
        }
    }

}
