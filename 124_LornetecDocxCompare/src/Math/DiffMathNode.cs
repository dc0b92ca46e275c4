/*
 * Pairs a left and a right content element with child nodes, forming a tree of matched math
 * content in which either side may be absent.
 */
namespace Lornetec.Docx.Compare.Math;

using System.Collections.Generic;
using Lornetec.Docx.Model.Content;

internal class DiffMathNode
{
    public IDocxContent ElementLeft { get; }
    public IDocxContent ElementRight { get; }
    public IReadOnlyList<DiffMathNode> Children { get; }

    public DiffMathNode(IDocxContent elementLeft, IDocxContent elementRight, IReadOnlyList<DiffMathNode>? children = null)
    {
        this.ElementLeft = elementLeft;
        this.ElementRight = elementRight;
        // A missing child list becomes an empty list, so Children is never null.
        this.Children = children ?? new List<DiffMathNode>();
    }

    public override string ToString()
    {
        // Falls back to the right element when the left is null, so the label names the type of
        // whichever side exists.
        return "Node<" + (this.ElementLeft ?? this.ElementRight).GetType().Name + ">";
    }
}
