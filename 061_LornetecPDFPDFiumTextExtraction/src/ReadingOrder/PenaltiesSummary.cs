/*
 * Holds a node, a child node and a dictionary of integer distances keyed by name, exactly as the
 * constructor receives them.
 */
using System.Collections.Generic;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder;

public class PenaltiesSummary
{
    public int Node { get; }
    public int ChildNode { get; }
    public Dictionary<string, int> Distances { get; }

    public PenaltiesSummary(int node, int childNode, Dictionary<string, int> distances)
    {
        Node = node;
        ChildNode = childNode;
        Distances = distances;
    }
}
