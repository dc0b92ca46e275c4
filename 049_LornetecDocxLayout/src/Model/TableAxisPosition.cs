namespace Lornetec.Docx.Layout.Model;

/// <summary>One axis of a floating table: the anchor it's measured against, and either one of Word's fixed alignments or a raw offset.</summary>
public readonly record struct TableAxisPosition(TableAnchor Anchor, TablePositionAlignment Alignment, double OffsetPoints);
