/*
 * Turns a document field into change-list tokens. Page-number fields (PAGE, NUMPAGES,
 * SECTIONPAGES) become a single childless token, preceded by sibling bookmark tokens, and their
 * runs are shaded in place with the field's token id. All other fields become one token whose
 * children are their instruction bookmarks followed by their serialized content. Complex fields
 * with no recognised instruction produce only bookmark tokens. Bookmarks are found by recursing
 * through instructions, nested complex fields and containers.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.FieldInstructions;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.Docx.ChangeList.Serializers;

internal static class FieldSerializer
{
    /// <summary>
    /// This is a lazy iterator, so no token id is taken and no run is shaded until the caller
    /// enumerates the result.
    /// </summary>
    public static IEnumerable<Token> HandleField(IField field, TokenId parentId, ChangeListState state)
    {
        // This path returns before a token id is allocated, so such fields use up no id. The cast
        // picks the IDocxContent overload, which searches both the instructions and the content of
        // the field.
        if (field is ComplexField { Instruction: FieldInstruction.None } complexField)
        {
            // Field without a recognised instruction: only its bookmarks are emitted
            foreach (var token in HandleBookmarks(IterateBookmarks((IDocxContent)complexField), parentId, state))
            {
                yield return token;
            }

            yield break;
        }

        var tokenId = state.TokenIdManager.GetNextTokenId();
        // Every field passed in must implement IRevisable, or this cast throws.
        var revision = ((IRevisable)field).Revision;

        if (field is ComplexField f)
        {
            state.Shader.Shade(f, tokenId);
        }

        // Only bookmarks inside the instruction part are gathered here. A field that is not a
        // ComplexField contributes none.
        var bookmarks = field is ComplexField cf
            ? IterateBookmarks(cf)
            : Enumerable.Empty<BookmarkStart>();

        var startToken = HandleStartToken(tokenId, parentId, field, revision);

        // A non-null start token marks a page-number field. Such a field keeps no child tokens,
        // and its bookmarks are parented to parentId.
        if (startToken is not null)
        {
            foreach (var styledRunContent in ((DocxContentContainer)field).Descendants<IStyledRunContent>())
            {
                // Each run inside the field is swapped for a shaded copy tagged with this field's
                // token id.
                var shadedContent = state.Shader.Shade(styledRunContent, tokenId);
                styledRunContent.ReplaceWith(shadedContent);
            }

            foreach (var token in HandleBookmarks(bookmarks, parentId, state))
            {
                yield return token;
            }

            yield return startToken;
        }
        else
        {
            // Other fields carry their result content as children
            var children = HandleBookmarks(bookmarks, tokenId, state)
                .Concat(RevisionTokenizer.SerializeChildren((DocxContentContainer)field, tokenId, state))
                .AsImmutableList();

            yield return HandleStartToken(tokenId, parentId, field, children, revision);
        }
    }

    /// <summary>
    /// One bookmark may yield several tokens. SelectMany keeps them in bookmark order.
    /// </summary>
    private static IEnumerable<Token> HandleBookmarks(IEnumerable<BookmarkStart> bookmarks, TokenId parentId, ChangeListState state)
    {
        return bookmarks.SelectMany(b => BookmarkSerializer.HandleBookmarkStart(b, parentId, state));
    }

    private static IEnumerable<BookmarkStart> IterateBookmarks(ComplexField complexField)
    {
        return complexField.Instructions
            .Elements()
            .SelectMany(IterateBookmarks);
    }

    private static IEnumerable<BookmarkStart> IterateBookmarks(IDocxContent content)
    {
        // ComplexField is tested before the general container case so that its instructions are
        // searched as well as its content. Content of any other kind yields nothing.
        switch (content)
        {
            case BookmarkStart bookmarkStart:
                yield return bookmarkStart;
                yield break;
            case ComplexField cf:
                foreach (var b in IterateBookmarks(cf))
                {
                    yield return b;
                }

                foreach (var cfb in cf.Content.SelectMany(IterateBookmarks))
                {
                    yield return cfb;
                }

                break;
            case DocxContentContainer container:
                foreach (var cb in container.Elements().SelectMany(IterateBookmarks))
                {
                    yield return cb;
                }

                break;
        }
    }

    /// <summary>
    /// Returns null for every instruction other than the three page fields. HandleField takes that
    /// as the signal to use the child-bearing overload.
    /// </summary>
    private static Token? HandleStartToken(TokenId tokenId, TokenId parentId, IField field, Revision revision)
    {
        switch (field.Instruction)
        {
            case FieldInstruction.Page:
                // PAGE field: current page number
                return new PageNumberToken(tokenId, parentId, null, revision);
            case FieldInstruction.NumPages:
                // NUMPAGES field: count of pages for the document
                return new PageCountToken(tokenId, parentId, null, PageCountType.Document, revision);
            case FieldInstruction.SectionPages:
                // SECTIONPAGES field: count of pages for current section
                return new PageCountToken(tokenId, parentId, null, PageCountType.Section, revision);
            default:
                return null;
        }
    }

    private static Token HandleStartToken(TokenId tokenId, TokenId parentId, IField field, ImmutableList<Token> children,
        Revision revision)
    {
        // Only FieldToken uses this value. For example, Ref with target "A" gives "Reference: A",
        // while PageRef gives its type name, "PageRef".
        string value = GetInstructionString(field.Instruction);

        switch (field.Instruction)
        {
            // A hyperlink whose Type is neither Internal nor External falls through to the default
            // FieldToken.
            case FieldInstruction.Hyperlink { Type: FieldHyperlinkType.Internal } internalHyperlink:
                return new InternalHyperlinkToken(tokenId, parentId, internalHyperlink.Target, children, revision);
            case FieldInstruction.Hyperlink { Type: FieldHyperlinkType.External } externalHyperlink:
                return new ExternalHyperlinkToken(tokenId, parentId, externalHyperlink.Target, children, revision);
            case FieldInstruction.Toc:
                return new TableOfContentsToken(tokenId, parentId, children, revision);
            case FieldInstruction.PageRef { } pageRef:
                // PAGEREF field: points to a bookmark
                return new FieldToken(
                    Id: tokenId,
                    ParentId: parentId,
                    FieldType: value,
                    Anchor: string.IsNullOrEmpty(pageRef.Target) ? null : pageRef.Target,
                    ChildTokens: children,
                    Revision: revision);
            default:
                return new FieldToken(
                    Id: tokenId,
                    ParentId: parentId,
                    FieldType: value,
                    Anchor: null,
                    ChildTokens: children,
                    Revision: revision);
        }
    }

    private static string GetInstructionString(FieldInstruction instruction)
    {
        return instruction switch
        {
            FieldInstruction.Ref r => "Reference: " + r.Target,
            FieldInstruction.IncludePicture p => "Picture: " + p.Target,
            _ => instruction.GetType().Name
        };
    }
}
