/*
 * Immutable holder pairing an integer index and a double value with a NodeType of Left, Right or
 * Point.
 */
using System;

namespace Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets
{
    internal class Node
    {
        public int Index { get; }

        public double Value { get; }

        public NodeType NodeType { get; }

        public Node(int index, double value, NodeType nodeType)
        {
            Index = index;
            Value = value;
            NodeType = nodeType;
        }
    }
}
