/*
 * Compares the content of one comment from the left and right documents and returns the comment
 * body for the revision document. The public Compare picks the path from the comment option and
 * which sides exist. It then redlines the result, strips the UUIDs added for diffing and restores
 * the paragraph id. The private Compare clones each side and tags it with UUIDs. It hands
 * one-sided comments to the inserter or deleter and two-sided comments to the element comparer,
 * always targeting the revision document's comments part.
 */
using System.Linq;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Compare.Redline;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format.Comments;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.OtherOpenXmlParts.Comments;

internal class CommentContentComparer
{
    /// <summary>
    /// Shared comparison state, used for the config, the three documents and their comments parts.
    /// </summary>
    private readonly ComparisonState _state;
    private readonly RedlineMarkUpGenerator _redlineMarkUpGenerator;

    public CommentContentComparer(ComparisonState state)
    {
        _state = state;
        // One generator is built per comparer from the configured redline compatibility mode and
        // reused for every comment.
        _redlineMarkUpGenerator = new RedlineMarkUpGenerator(_state.Config.Redline.ToCompatibilityMode());
    }

    /// <summary>
    /// Returns the merged body of one comment; at least one of left and right is expected to be
    /// non-null.
    /// </summary>
    public IReadOnlyXElement? Compare(Comment? left, Comment? right)
    {
        // This will return the right comment without a
        // tracked-change to its content
        if (_state.Config.CommentOptions is CommentOptions.ShowModified)
        {
            // With ShowModified, a right comment is returned unchanged, without a tracked-change
            // wrapper.
            if (right is not null)
            {
                return right.Content;
            }

            // Left-only content is cloned, with its relationships moved from the left comments
            // part into the revision comments part so any references still resolve.
            return DocxUtils.CloneElementAndUpdateRelationships(
                left.AssertNotNull().Content,
                _state.LeftDocument.MainDocxPart.CommentsPart,
                (Format.DocxPart)_state.RevisionDocument.MainDocxPart.CommentsPart);
        }

        var leftContent = left?.Content;
        var rightContent = right?.Content;

        var comparedElement = Compare(leftContent, rightContent);
        // Turns the diff result into tracked-change markup.
        var redlined = _redlineMarkUpGenerator.ConvertToRedline(comparedElement);
        // The UUIDs added in the private Compare are only needed during diffing, so they are
        // removed from the final markup.
        redlined.RemoveUuidsFromMarkupInElement();

        // The right comment's paragraph id wins, for example when both sides exist; left is only
        // used when right is null.
        var paraId = (right ?? left!).ParaId;
        if (paraId is not null)
        {
            // The paragraph id goes on the last w:p, the paragraph Word uses to identify the
            // comment. Last() throws if the redlined body has no paragraphs.
            redlined
                .Elements(XNames.W.p)
                .Last()
                .GetOrCreateAttribute(XNames.W14.paraId)
                .Item1.SetValue(paraId);
        }

        return redlined;
    }

    /// <summary>
    /// Returns an element with the same root as the existing side and children marked as inserted,
    /// deleted or compared.
    /// </summary>
    private XElement? Compare(IReadOnlyXElement? left, IReadOnlyXElement? right)
    {
        // One or none is null

        if (left is null)
        {
            // Insertion path: the whole right body is new, so its clone is tagged and every child
            // goes through the inserter against the right comments part.
            var leftUnwrapped = right.AssertNotNull().Clone();
            leftUnwrapped.AddUuidsToMarkupInElement();

            var resultA = right.CloneWithoutChildren();

            var childrenA = XElementInserter.InsertChildren(
                leftUnwrapped,
                _state.RightDocument.MainDocxPart.CommentsPart.AssertNotNull(),
                (Format.DocxPart)_state.RevisionDocument.MainDocxPart.CommentsPart,
                _state);

            resultA.Add(childrenA);

            return resultA;
        }

        if (right is null)
        {
            // Deletion path, mirroring the insertion one: every left child is marked deleted
            // against the left comments part.
            var leftUnwrapped = left.Clone();
            leftUnwrapped.AddUuidsToMarkupInElement();

            var resultA = left.CloneWithoutChildren();

            var childrenA = XElementDeleter.DeleteChildren(
                leftUnwrapped,
                _state.LeftDocument.MainDocxPart.CommentsPart.AssertNotNull(),
                (Format.DocxPart)_state.RevisionDocument.MainDocxPart.CommentsPart,
                _state);

            resultA.Add(childrenA);

            return resultA;
        }

        // Both left and right are not null

        var leftClone = left.Clone();
        // Both sides are cloned before tagging so the source documents' comment XML is left
        // unmodified.
        leftClone.AddUuidsToMarkupInElement();

        var rightClone = right.Clone();
        rightClone.AddUuidsToMarkupInElement();

        // Both comments parts are passed so relationships from either side can be carried into the
        // revision part.
        return XElementComparer.Compare(
            leftClone,
            rightClone,
            _state.LeftDocument.MainDocxPart.CommentsPart.AssertNotNull(),
            _state.RightDocument.MainDocxPart.CommentsPart.AssertNotNull(),
            (Format.DocxPart)_state.RevisionDocument.MainDocxPart.CommentsPart,
            _state);
    }
}
