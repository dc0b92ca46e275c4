/*
 * Tracks which left, right and revision parts are being compared, using three parallel stacks so a
 * nested part comparison can push its own context and then restore the outer one. PushContext and
 * PopContext must be called in matched pairs. Reading a part while the stacks are empty throws,
 * because Stack.Peek does.
 */
using Lornetec.Docx.Format;
using static Lornetec.Utilities.NetStandard.Extensions.MiscExtensions;

namespace Lornetec.Docx.Compare.State;

internal class DocxPartContext
{
    private readonly Stack<IReadOnlyDocxPart> leftPartStack = new();
    private readonly Stack<IReadOnlyDocxPart> rightPartStack = new();
    private readonly Stack<DocxPart> revisionPartStack = new();

    public IReadOnlyDocxPart LeftPart => leftPartStack.Peek();

    public IReadOnlyDocxPart RightPart => rightPartStack.Peek();

    public DocxPart RevisionPart => revisionPartStack.Peek();

    /// <summary>
    /// One side may be null when a part exists in only one document. That null is pushed as is, so
    /// LeftPart or RightPart can return null despite its declared type.
    /// </summary>
    public void PushContext(IReadOnlyDocxPart? leftPart, IReadOnlyDocxPart? rightPart, DocxPart revisionPart)
    {
        if (leftPart == null && rightPart == null)
        {
            throw new DocxCompareException("left and right part cannot both be null!");
        }

        if (leftPart != null && rightPart != null && leftPart.ContentType != rightPart.ContentType)
        {
            throw new DocxCompareException("You should only compare elements from parts with the same content type!");
        }

        // The revision part is checked against whichever input side is present, the left one if
        // both are.
        if (revisionPart.ContentType != (leftPart ?? rightPart).AssertNotNull().ContentType)
        {
            throw new DocxCompareException("revisionPart is of unexpected content type!");
        }

        leftPartStack.Push(leftPart!);
        rightPartStack.Push(rightPart!);
        revisionPartStack.Push(revisionPart);
    }

    /// <summary>
    /// Pops all three stacks together so they stay aligned.
    /// </summary>
    public void PopContext()
    {
        leftPartStack.Pop();
        rightPartStack.Pop();
        revisionPartStack.Pop();
    }
}
