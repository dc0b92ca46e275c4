using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;
using Lornetec.ComparisonData.Reporting.Model;

namespace Lornetec.ComparisonData.Reporting {

    /// <summary>
    /// Collects the non-body story changes (footnotes and endnotes) that the AI markdown conversion
    /// must carry, and renders their content on demand.
    /// </summary>
    /// <remarks>
    /// Built once per conversion from the full operation list. The renderer requests a story as it reaches
    /// the marker, and anything never reached is drained at the end.
    /// </remarks>
    internal sealed class AiRedlineEntries {

        /// <summary>Label prefixed to a stand-alone inserted comment in the AI Redline markdown.</summary>
        internal const string CommentAddedLabel = "[comment added] ";

        /// <summary>Label prefixed to a stand-alone deleted comment in the AI Redline markdown.</summary>
        internal const string CommentRemovedLabel = "[comment removed] ";

        // Keyed by comment id, for looking a reply's root up.
        private readonly Dictionary<string, ReportCommentDetails> commentsById =
            new Dictionary<string, ReportCommentDetails>();

        // Replies, grouped by the id of their thread root.
        private readonly Dictionary<string, List<ReportCommentDetails>> threadIndex =
            new Dictionary<string, List<ReportCommentDetails>>();

        // The comments that start a thread, in document order.
        private readonly List<ReportCommentDetails> threadRoots = new List<ReportCommentDetails>();

        /// <summary>Thread roots already rendered into a body footnote block.</summary>
        private readonly HashSet<string> emittedComments = new HashSet<string>();

        /// <summary>
        /// Markdown map key for a body comment: <c>c:id</c>.
        /// </summary>
        internal static string CommentEntryKey(string commentId) => "c:" + commentId;

        /// <summary>
        /// Groups the comments by thread for rendering.
        /// </summary>
        private void IndexCommentThreads(RenderContext context) {
            // Every comment is indexed before any thread is resolved, because a reply can come
            // before its root in the list and the lookup in ThreadRootFor needs the root present.
            // With duplicate ids, the last one wins.
            foreach (var comment in context.Comments) {
                commentsById[comment.Id] = comment;
            }
            foreach (var comment in context.Comments) {
                // A null result makes this comment a thread root. That covers real roots, orphaned
                // replies, and replies whose root is itself a reply, so nesting is never more than
                // one level deep.
                string root = ThreadRootFor(comment);
                if (root == null) {
                    threadRoots.Add(comment);
                    continue;
                }
                if (!threadIndex.TryGetValue(root, out var replies)) {
                    replies = new List<ReportCommentDetails>();
                    threadIndex[root] = replies;
                }
                replies.Add(comment);
            }
        }

        /// <summary>
        /// The comment a comment is a reply to, or null when it is not a reply, its root is not in this
        /// document's comments, or its root is itself a reply.
        /// </summary>
        /// <remarks>
        /// A reply whose root is missing is reported as its own thread.
        /// </remarks>
        private string ThreadRootFor(ReportCommentDetails comment) {
            string root = comment.ThreadRootId;
            // A comment that names itself as its root is not a reply.
            if (!string.IsNullOrEmpty(root) &&
                root != comment.Id &&
                commentsById.TryGetValue(root, out var rootComment) &&
                !IsReply(rootComment)) {
                return root;
            }
            return null;
        }

        /// <summary>A comment is a reply only when its thread root is a different, real comment.</summary>
        private static bool IsReply(ReportCommentDetails comment) =>
            !string.IsNullOrEmpty(comment.ThreadRootId) && comment.ThreadRootId != comment.Id;

        /// <summary>
        /// Renders the thread holding a body comment marker; only the first marker of a thread does,
        /// the rest match the emitted-id set.
        /// </summary>
        private bool EmitCommentBlock(string listKey, RenderContext context, out string block) {
            block = null;
            // A key without the "c:" prefix returns false, so EmitOne goes on to treat it as a
            // story key.
            if (!listKey.StartsWith("c:", StringComparison.Ordinal)) {
                return false;
            }
            string commentId = listKey.Substring("c:".Length);
            // An unknown comment id still counts as handled. It produces no block and never falls
            // through to the story lookup.
            if (!commentsById.TryGetValue(commentId, out var comment)) {
                return true;
            }
            // A marker on a reply is redirected to its root, so the whole thread renders in the
            // root's place.
            var root = ThreadRootFor(comment) is string rootId ? commentsById[rootId] : comment;
            // Markers after the first in the same thread find the root already present and leave
            // the block null.
            if (emittedComments.Add(root.Id)) {
                block = BuildCommentThread(root, context);
            }
            return true;
        }

        /// <summary>
        /// Renders every thread whose root has not been emitted yet.
        /// </summary>
        private IEnumerable<string> GetThreadBlocks(RenderContext context) {
            foreach (var root in threadRoots) {
                // This set is shared with EmitCommentBlock, so a thread already rendered at a
                // marker is skipped here.
                if (!emittedComments.Add(root.Id)) {
                    continue;
                }
                yield return BuildCommentThread(root, context);
            }
        }

        /// <summary>
        /// Renders a whole thread as one footnote body: the root, then each reply in comment-number order.
        /// </summary>
        private string BuildCommentThread(ReportCommentDetails root, RenderContext context) {
            threadIndex.TryGetValue(root.Id, out var replies);
            // Registers each comment's number before rendering.
            context.CommentNumber(root.Id);
            // The root's number is requested before the replies' numbers, so every value the sort
            // below compares has already been requested once.
            foreach (var comment in replies ?? new List<ReportCommentDetails>()) {
                context.CommentNumber(comment.Id);
            }

            var blocks = new List<string> { CommentBlock(root, context, string.Empty) };
            if (replies != null) {
                replies.Sort((a, b) => context.CommentNumber(a.Id).CompareTo(context.CommentNumber(b.Id)));
                foreach (var reply in replies) {
                    blocks.Add(CommentBlock(reply, context, "  ↳ "));
                }
            }
            return string.Join("\n", blocks);
        }

        /// <summary>
        /// Renders one comment line: the comment reference, header, resolved flag and body.
        /// </summary>
        private static string CommentBlock(ReportCommentDetails comment, RenderContext context, string indent) {
            var header = indent + AiRedlineTokenMarkers.CommentReference(context.CommentNumber(comment.Id)) +
                CommentHeader(comment) +
                (comment.Resolved.GetValueOrDefault() ? " [resolved]" : string.Empty) + ":";

            string body = CommentBody(comment, context);
            // An empty body leaves the header ending in ":" with no trailing space.
            return body.Length == 0 ? header : header + " " + body;
        }

        /// <summary>The Markdown header for a comment footnote: <c> Author (Date)</c>.</summary>
        private static string CommentHeader(ReportCommentDetails comment) {
            // Initials stand in only when the author is null or empty. If both are empty, the
            // header omits the name.
            string author = string.IsNullOrEmpty(comment.Author) ? comment.Initials : comment.Author;
            var builder = new StringBuilder();
            if (!string.IsNullOrEmpty(author)) {
                builder.Append(' ').Append(MarkerEscape.EscapeText(author, false, false));
            }
            if (!string.IsNullOrEmpty(comment.Date)) {
                builder.Append(" (").Append(comment.Date).Append(')');
            }
            return builder.ToString();
        }

        /// <summary>
        /// The text rows of a comment, flattened — a stand-alone inserted or deleted comment is
        /// announced with a label, as in the main body.
        /// </summary>
        private static string CommentBody(ReportCommentDetails comment, RenderContext context) {
            string commentLabel = CommentChangeLabel(comment.SubOperations);
            bool isStandaloneComment = commentLabel.Length > 0;
            var sink = new RenderSink(context);
            foreach (var subOp in comment.SubOperations) {
                AiRedlineMarkdownGenerator.StandardOperationTokens? tokens =
                    AiRedlineMarkdownGenerator.GetStandardOperationTokens(subOp, context, false, false, isStandaloneComment);
                if (tokens == null) {
                    continue;
                }
                if (isStandaloneComment) {
                    // A stand-alone comment shows its text without change markup, because the
                    // label already says what happened. A deleted comment has no modified text, so
                    // the original text is used.
                    sink.Append(tokens.Value.ModText ?? tokens.Value.OrigText);
                }
                else {
                    AiRedlineMarkdownGenerator.AppendStandardOperation(subOp, tokens.Value, context, false, sink);
                }
            }
            sink.Flush();
            // TrimEnd with an empty array trims trailing whitespace.
            return (commentLabel + AiRedlineTokenMarkers.Flatten(sink.ToText())).TrimEnd(Array.Empty<char>());
        }

        /// <summary>
        /// "[comment added] " when every sub-operation of a comment is an insertion, "[comment removed] "
        /// when all are deletions, otherwise an empty string (regular mixed comments keep their normal
        /// paragraph prefixes).
        /// </summary>
        private static string CommentChangeLabel(List<ReportSubOperation> subOperations) {
            // Without this check both flags would stay true, and an empty comment would be
            // labelled as added.
            if (subOperations.Count == 0) {
                return string.Empty;
            }
            bool allInserted = true;
            bool allDeleted = true;
            foreach (var subOp in subOperations) {
                // Any kind other than insertion or deletion clears both flags, so the comment gets
                // no label.
                allInserted &= subOp.Kind == "insertion";
                allDeleted &= subOp.Kind == "deletion";
            }
            if (allInserted) {
                return CommentAddedLabel;
            }
            return allDeleted ? CommentRemovedLabel : string.Empty;
        }
        private readonly Dictionary<string, Story> stories = new Dictionary<string, Story>();
        private readonly List<Story> registered = new List<Story>();

        /// <summary>Entry keys already rendered — drain is idempotent.</summary>
        private readonly HashSet<string> emitted = new HashSet<string>();

        /// <summary>Entry keys of every story the detector gave a real id.</summary>
        private readonly HashSet<string> namedKeys = new HashSet<string>();

        /// <summary>Body operations: everything not attributed to a story.</summary>
        public List<ReportOperation> BodyOperations { get; } = new List<ReportOperation>();

        /// <summary>
        /// Changes rendered inside stories, as counted by
        /// <see cref="AiRedlineMarkdownGenerator.RenderOperations"/>.
        /// </summary>
        public int TotalChanges { get; private set; }

        /// <summary>Markdown map key for a story's content in the fixed export map: <c>"fn:2"</c>.</summary>
        internal static string NoteEntryKey(string markerPrefix, string noteId) => markerPrefix + ":" + noteId;

        /// <summary>
        /// Gathers the non-body stories from the operations' part attribution.
        /// </summary>
        public static AiRedlineEntries Create(IEnumerable<ReportOperation> operations, RenderContext context) {
            var entries = new AiRedlineEntries();
            // The operations are materialised because they are enumerated twice.
            var ops = operations.ToList();
            // All detector ids are collected before any story is registered, so a generated
            // position number cannot take an id that only appears later.
            foreach (var op in ops) {
                if (op?.Part?.Id != null && op.Part.Kind != null &&
                    KindToMarker.TryGetValue(op.Part.Kind, out var namedMarker)) {
                    entries.namedKeys.Add(NoteEntryKey(namedMarker, op.Part.Id));
                }
            }
            foreach (var op in ops) {
                // A null operation, or one with no part kind, is treated as body content.
                string partKind = op?.Part?.Kind;
                if (string.IsNullOrEmpty(partKind)) {
                    entries.BodyOperations.Add(op);
                    continue;
                }
                if (KindToMarker.TryGetValue(partKind, out var listKey)) {
                    entries.GetOrRegister(listKey, op.Part.Id).Operations.Add(op);
                }
            }
            entries.IndexCommentThreads(context);
            return entries;
        }

        // ---------- Render-time discovery & emission ----------

        private Story GetOrRegister(string listKey, string partId) {
            // Operations without an id all share the key "?" of their kind, for example "fn:?", so
            // they collect into one story.
            string key = NoteEntryKey(listKey, partId ?? "?");
            if (stories.TryGetValue(key, out var story)) {
                return story;
            }
            // No id from the detector becomes a 1-based position, distinctly from any real id.
            string id = partId ?? NextUnnamed(listKey);
            story = new Story(listKey, id);
            stories[key] = story;
            // The story is stored under both its "?" key and its assigned key, but it appears in
            // the registered list only once.
            stories[NoteEntryKey(listKey, id)] = story; // render-time refs carry the same id
            registered.Add(story);
            return story;
        }

        private string NextUnnamed(string listKey) {
            int count = 0;
            foreach (var s in registered) {
                if (s.ListKey == listKey) {
                    count++;
                }
            }
            // For example, with two footnotes already registered the candidate is "3". If "fn:3"
            // is a detector id or already taken, "4" is tried next.
            int n = count + 1;
            string candidate = n.ToString(CultureInfo.InvariantCulture);
            while (namedKeys.Contains(NoteEntryKey(listKey, candidate)) ||
                   stories.ContainsKey(NoteEntryKey(listKey, candidate))) {
                n++;
                candidate = n.ToString(CultureInfo.InvariantCulture);
            }
            return candidate;
        }

        /// <summary>
        /// Render-time: emits every entry the renderer requested at its marker.
        /// </summary>
        public void Drain(RenderContext context, RenderSink sink) {
            // Rendering a requested story can queue further requests, and this loop takes those as
            // well until the queue is empty.
            while (context.TryTakeRequestedEntry(out var key)) {
                string block = EmitOne(key, context);
                if (block != null) {
                    sink.DeferBlock(block);
                }
            }
        }

        /// <summary>
        /// After the body has rendered: emits every story and comment thread never reached at its
        /// marker. Re-scans to a fixpoint, because rendering a late story can request more.
        /// </summary>
        public void DrainRemaining(RenderContext context, RenderSink sink) {
            // The loop ends because each story key and each thread root enters its emitted set
            // only once. A pass that writes nothing leaves changed false.
            bool changed = true;
            while (changed) {
                changed = false;
                foreach (var story in OrderedStories()) {
                    // Stories are not forced here, so stories already emitted, and stories with
                    // empty content, report no change.
                    changed |= Emit(EmitStory(story, context, force: false), sink);
                }
                foreach (var block in GetThreadBlocks(context)) {
                    changed |= Emit(block, sink);
                }
                Drain(context, sink);
            }
        }

        /// <summary>Appends a non-null block; reports whether one was written.</summary>
        private static bool Emit(string block, RenderSink sink) {
            if (block == null) {
                return false;
            }
            sink.DeferBlock(block);
            return true;
        }

        /// <summary>
        /// Resolves one requested key, or null when already emitted.
        /// </summary>
        private string EmitOne(string key, RenderContext context) {
            if (!emitted.Add(key)) {
                return null;
            }
            // Comment keys return here even when the block is null.
            if (EmitCommentBlock(key, context, out var commentBlock)) {
                return commentBlock;
            }
            // A reference to a story that was never registered still needs a definition for
            // the "[^id]" the body already carries.
            return stories.TryGetValue(key, out var story)
                ? EmitStory(story, context, force: true)
                : MissingStoryBlock(key);
        }

        /// <summary>
        /// The registered stories by numeric id; in registration order when any id is not a number.
        /// </summary>
        private IEnumerable<Story> OrderedStories() {
            // Iteration runs over a copy, so the order cannot shift while stories render.
            var snapshot = registered.ToList();
            var numbers = new List<int>(snapshot.Count);
            foreach (var story in snapshot) {
                // A single non-numeric id makes the whole list fall back to registration order.
                if (!int.TryParse(story.Id, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n)) {
                    return snapshot;
                }
                numbers.Add(n);
            }
            var order = Enumerable.Range(0, snapshot.Count).ToList();
            // Equal ids are tied by position because List.Sort is not stable. For ids 10, 2, 2 the
            // order is the first 2, then the second 2, then 10.
            order.Sort((a, b) => numbers[a] == numbers[b] ? a.CompareTo(b) : numbers[a].CompareTo(numbers[b]));
            return order.Select(i => snapshot[i]).ToList();
        }

        /// <summary>
        /// Renders one story's content. Marked as rendered first, so a self-reference
        /// cannot recurse; any refs discovered inside it are picked up by the caller.
        /// </summary>
        private string EmitStory(Story story, RenderContext context, bool force) {
            string key = NoteEntryKey(story.ListKey, story.Id);
            // A forced call skips this check and renders even if the story was emitted before.
            if (!force && !emitted.Add(key)) {
                return null;
            }

            var sink = new RenderSink(context);
            TotalChanges += AiRedlineMarkdownGenerator.RenderOperations(story.Operations, context, sink);
            string content = sink.ToText().Trim();
            // A forced empty story still gets a definition, with a placeholder as its content.
            if (content.Length == 0 && !force) {
                return null;
            }
            // The prefix and id are joined without the colon, so list key "fn" with id "2" gives
            // "[^fn2]: ".
            return "[^" + story.ListKey + story.Id + "]: " + (content.Length == 0 ? "[content not captured]" : content);
        }

        /// <summary>The definition for a marker the body references but no story backs.</summary>
        private static string MissingStoryBlock(string key) {
            int colon = key.IndexOf(':');
            string type = colon < 0 ? string.Empty : key.Substring(0, colon);
            // Only footnote and endnote keys get a placeholder. Any other key returns null, and
            // Drain skips null blocks.
            if (type != "fn" && type != "en") {
                return null;
            }
            // For example, "en:7" becomes "[^en7]: [content not captured]".
            return "[^" + type + key.Substring(colon + 1) + "]: [content not captured]";
        }

        /// <summary>
        /// The part kinds carried as stories, and the marker prefix of each.
        /// </summary>
        private static readonly Dictionary<string, string> KindToMarker = new Dictionary<string, string> {
            ["footnote"] = "fn",
            ["endnote"] = "en",
        };

        /// <summary>
        /// One footnote or endnote: its marker prefix, its id and the operations inside it.
        /// </summary>
        private sealed class Story {
            public Story(string listKey, string id) {
                ListKey = listKey;
                Id = id;
            }

            public string ListKey { get; }
            public string Id { get; }
            public List<ReportOperation> Operations { get; } = new List<ReportOperation>();
        }
    }
}
