/*
 * Models what part of a worksheet an edit covers: a column span, a row span, a single cell, or a
 * rectangular cell range. The private constructor lets only the nested records derive from the
 * abstract record, so the set of scope kinds is closed. Spans and ranges store a start plus an
 * unsigned size. From each they derive To as the exclusive bound and End as the inclusive last
 * index.
 */
using System;
using System.Linq;
using Aspose.Cells;

namespace Lornetec.Xlsx.ChangeList.Events;

public abstract record EditScope
{
    private EditScope()
    {
        // restrict inheritance to only nested classes
    }

    /// <summary>
    /// With the default sizes this returns a one-by-one range covering just the cell at from.
    /// </summary>
    public static Range CellRange(CellRef from, uint width = 1, uint height = 1)
    {
        return new Range(from, width, height);
    }

    public abstract record Span : EditScope
    {
        protected Span(int From, uint Size)
        {
            this.From = From;
            this.Size = Size;
        }

        public int From { get; init; }
        public uint Size { get; init; }

        /// <summary>
        /// From 3 and Size 2 give To 5 and End 4; a Size of 0 makes End one less than From.
        /// </summary>
        public int To => From + (int)Size;
        public int End => From + (int)Size - 1;

        /// <summary>
        /// These records have no primary constructor, so positional patterns like ColSpan(var from,
        /// var size) rely on this explicit Deconstruct.
        /// </summary>
        public void Deconstruct(out int From, out uint Size)
        {
            From = this.From;
            Size = this.Size;
        }
    }

    public sealed record ColSpan : Span
    {
        public ColSpan(int From, uint Size) : base(From, Size)
        {
        }

        /// <summary>
        /// A single-column span.
        /// </summary>
        public ColSpan(int From) : this(From, 1u)
        {
        }
    }

    public sealed record RowSpan : Span
    {
        public RowSpan(int From, uint Size) : base(From, Size)
        {
        }

        /// <summary>
        /// A single-row span.
        /// </summary>
        public RowSpan(int From) : this(From, 1u)
        {
        }
    }

    public sealed record CellRef : EditScope
    {
        public CellRef(int Col, int Row)
        {
            this.Col = Col;
            this.Row = Row;
        }

        public int Col { get; init; }
        public int Row { get; init; }

        public static CellRef From(Cell cell)
        {
            return new CellRef(cell.Column, cell.Row);
        }

        public void Deconstruct(out int Col, out int Row)
        {
            Col = this.Col;
            Row = this.Row;
        }
    }

    public sealed record Range : EditScope
    {
        public Range(CellRef From, uint Width, uint Height)
        {
            this.From = From;
            this.Width = Width;
            this.Height = Height;
        }

        public CellRef From { get; init; }
        public uint Width { get; init; }
        public uint Height { get; init; }

        /// <summary>
        /// From (2,5), Width 3 and Height 1 give To (5,6) and End (4,5).
        /// </summary>
        public CellRef To => new CellRef(From.Col + (int)Width, From.Row + (int)Height);
        public CellRef End => new CellRef(From.Col + (int)Width - 1, From.Row + (int)Height - 1);

        public void Deconstruct(out CellRef From, out uint Width, out uint Height)
        {
            From = this.From;
            Width = this.Width;
            Height = this.Height;
        }
    }
}
