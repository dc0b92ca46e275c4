/*
 * Holds one column's optional width and spacing, read from and written to an element's w and space
 * attributes. From and ToXElement are the parse and write pair; the other members give the sealed
 * class record-style value behavior, all walking Width then Space in the same order.
 */
namespace Lornetec.Docx.Model.Styles.Properties;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

public sealed class Column(int? Width, int? Space) : IEquatable<Column>
{
    public int? Width { get; init; } = Width;
    public int? Space { get; init; } = Space;

    private Type EqualityContract => typeof(Column);

    public static Column From(IReadOnlyXElement element)
    {
        // The element's own name is ignored, so ToXElement can emit the values under any name the
        // caller picks.
        return new Column(element.Attribute(XNames.W.w).ParseTwipsOrNull(), element.Attribute(XNames.W.space).ParseTwipsOrNull());
    }

    public XElement ToXElement(XName name)
    {
        return new XElement(name, XNames.W.w.ToAttributeIfNotNull(Width), XNames.W.space.ToAttributeIfNotNull(Space));
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append("Column");
        sb.Append(" { ");
        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }
        sb.Append('}');
        return sb.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        // Guards against stack exhaustion; a null value appends nothing, so Column(720, null)
        // prints "Column { Width = 720, Space =  }".
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("Width = ");
        builder.Append(Width);
        builder.Append(", Space = ");
        builder.Append(Space);
        return true;
    }

    public static bool operator !=(Column? left, Column? right)
    {
        return !(left == right);
    }

    public static bool operator ==(Column? left, Column? right)
    {
        return (object?)left == right || (left is not null && left.Equals(right));
    }

    public override int GetHashCode()
    {
        // Folds the type hash, then Width, then Space by multiply-and-add; a null value
        // contributes 0.
        return (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(Width)) * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(Space);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as Column);
    }

    public bool Equals(Column? other)
    {
        // The same reference wins at once; otherwise the other must be non-null, share the
        // contract type and match both values, with two nulls counting as equal.
        return (object)this == other || (other is not null && EqualityContract == other.EqualityContract && EqualityComparer<int?>.Default.Equals(Width, other.Width) && EqualityComparer<int?>.Default.Equals(Space, other.Space));
    }

    public Column Clone()
    {
        return new Column(this);
    }

    private Column(Column original) : this(original.Width, original.Space)
    {
    }

    public void Deconstruct(out int? Width, out int? Space)
    {
        Width = this.Width;
        Space = this.Space;
    }
}
