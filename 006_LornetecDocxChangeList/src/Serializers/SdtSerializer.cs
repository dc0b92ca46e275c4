/*
 * Turns a content control into an SdtToken wrapping its serialized children, or flattens it into
 * its parent when it wraps table rows or cells. The sub-type comes from a fallback chain over the
 * control's properties. Its insert or delete revision is kept only when its inline children agree
 * with it.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.Docx.ChangeList.Serializers
{
    internal static class SdtSerializer
    {
        /// <summary>
        /// Unlike the run handlers, this returns a materialized collection, so the work runs at
        /// call time.
        /// </summary>
        public static IEnumerable<Token> HandleSdt(Sdt sdt, TokenId parentId, ChangeListState state)
        {
            // We'll need a token ID later, but it needs to be requested before we handle any of the Sdt's
            // children.
            var tokenId = state.TokenIdManager.GetNextTokenId();

            // Table-level controls produce no token of their own. Their children are attached
            // straight to parentId and the reserved tokenId goes unused.
            if (IsTableContainer(sdt))
            {
                return RevisionTokenizer.SerializeChildren(sdt, parentId, state).AsImmutableList();
            }

            var children = RevisionTokenizer.SerializeChildren(sdt, tokenId, state).AsImmutableList();
            
            var token = new SdtToken(
                Id: tokenId,
                ParentId: parentId,
                SubType: GetSubType(sdt.Properties),
                IsPlaceholder: GetIsPlaceholder(sdt.Properties),
                ChildTokens: children,
                Revision: GetPropagatedRevision(sdt.Revision, children)
            );
            
            return new SdtToken[] {token};
        }
        
        private static Revision? GetPropagatedRevision(Revision? revision, IEnumerable<Token> childTokens)
        {
            // Null, move and other revisions pass through unchanged. Only insert and delete are
            // checked against the children.
            if (revision is not (Revision.Insert or Revision.Delete))
                return revision;

            // Example: an inserted control holding unrevised text has a child with revision type
            // null, which differs from true, so the control ends up unrevised. A MoveTo child
            // would count as matching an insert.
            var containsConflictingRevisions = childTokens.SelectMany(t => t.DescendantsAndSelf())
                .Where(IsInlineToken) // ignore block elements like paragraph breaks
                .Any(t => GetRevisionType(t.Revision) != GetRevisionType(revision));

            return containsConflictingRevisions
                ? null // leave the <sdt> unrevised
                : revision; // keep the provided revision
        }

        /// <summary>
        /// Collapses revisions to true (added), false (removed) or null (neither), so moves compare
        /// equal to insert or delete.
        /// </summary>
        private static bool? GetRevisionType(Revision? revision)
        {
            return revision switch
            {
                Revision.Insert or Revision.MoveTo => true,
                Revision.Delete or Revision.MoveFrom => false,
                _ => null
            };
        }

        /// <summary>
        /// Paragraph breaks are excluded, but other breaks count as inline content.
        /// </summary>
        private static bool IsInlineToken(Token token) =>
            token switch
            {
                RunContentToken and not BreakToken {BreakType: ChangeListBreakType.Paragraph} => true,
                ImageToken or MathToken or PageNumberToken or PageCountToken => true,
                _ => false
            };

        private static bool IsTableContainer(Sdt sdt) =>  sdt.Elements().Any(e => e is TableRow or TableCell);

        /// <summary>
        /// Example: a doc-part gallery of "Watermarks" gives "waterMark". Otherwise the chain tries
        /// a non-blank alias, then tag, then the raw gallery text, then the type element's XML
        /// local name, and finally "content-control".
        /// </summary>
        internal static string? GetSubType(SdtProperties properties) =>
            GetTypeKeyword(properties.Type) ?? Normalize(properties.GetValueOrDefault<SdtAlias>()?.Value) ??
            Normalize(properties.GetValueOrDefault<SdtTag>()?.Value) ?? Normalize(GetGallery(properties.Type)) ??
            GetTypeElementName(properties.Type) ?? "content-control";

        private static string? GetTypeKeyword(ISdtType? type) =>
            GetGallery(type) switch
            {
                "Table of Contents" => "tableOfContents",
                "Watermarks" => "waterMark",
                "Cover Pages" => "coverPage",
                _ => null
            };

        private static string? GetGallery(ISdtType? type) => (type as SdtDocPartObj)?.DocPartGallery;

        private static string? GetTypeElementName(ISdtType? type) => type?.ToXElement().Name.LocalName;

        /// <summary>
        /// Returns true or null, never false. Date controls always give null, and an absent or
        /// false showing-placeholder flag also gives null.
        /// </summary>
        internal static bool? GetIsPlaceholder(SdtProperties properties)
        {
            if (properties.Type is SdtDate)
                return null;

            // The ?? binds tighter than ?:, so a missing value is treated as false before the
            // test.
            return properties.GetValueOrDefault<SdtShowingPlaceholder>()?.Value ?? false
                ? true
                : null;
        }

        /// <summary>
        /// Treats empty and whitespace-only strings as missing so the sub-type chain moves on to
        /// the next source.
        /// </summary>
        private static string? Normalize(string? value) => string.IsNullOrWhiteSpace(value) ? null : value;
    }
}
