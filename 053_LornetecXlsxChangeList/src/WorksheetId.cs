/*
 * Identifies a worksheet by its Aspose tab id. Equality and hashing use only that int, so it
 * serves as a dictionary key, and it converts implicitly to an invariant-culture string.
 */
using System.Text;

namespace Lornetec.Xlsx.ChangeList;

public readonly struct WorksheetId : IEquatable<WorksheetId>
{
    public int Id { get; init; }

    public WorksheetId(int Id)
    {
        this.Id = Id;
    }

    public static WorksheetId From(Aspose.Cells.Worksheet worksheet)
    {
        return new WorksheetId(worksheet.TabId);
    }

    public static implicit operator string(WorksheetId id)
    {
        // The invariant culture keeps the digits free of locale-specific formatting; for example,
        // id 12 becomes "12".
        return id.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Produces record-style text; for example, Id 5 gives "WorksheetId { Id = 5 }".
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("WorksheetId");
        builder.Append(" { ");
        var __separatorNeeded = this.PrintMembers(builder);
        // PrintMembers always returns true, so a space always precedes the closing brace.
        if (__separatorNeeded)
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }
    
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Id = ");
        builder.Append(this.Id.ToString());
        return true;
    }

    public static bool operator !=(WorksheetId left, WorksheetId right)
    {
        return !(left == right);
    }
    
    public static bool operator ==(WorksheetId left, WorksheetId right)
    {
        return left.Equals(right);
    }
    
    public override int GetHashCode()
    {
        // The hash uses Id alone, matching Equals, so two values with the same tab id collide as
        // the same key.
        return EqualityComparer<int>.Default.GetHashCode(this.Id);
    }

    public override bool Equals(object? obj) {
        // Null or any non-WorksheetId object compares unequal.
        return obj is WorksheetId && Equals((WorksheetId) obj);
    }

    public bool Equals(WorksheetId other)
    {
        return EqualityComparer<int>.Default.Equals(this.Id, other.Id);
    }

    public void Deconstruct(out int Id)
    {
        Id = this.Id;
    }
}
