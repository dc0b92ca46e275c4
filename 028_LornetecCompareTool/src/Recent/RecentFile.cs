/*
 * One remembered file: its source, its name, its URL or path, and when it was used. Equality and
 * the hash use only Source and Url, so the same file with a different name or timestamp counts as
 * equal.
 */
using Lornetec.CompareTool.CompareSelector;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.Recent;

[Serializable]
public class RecentFile : IEquatable<RecentFile>
{
    public required FileSource Source { get; init; }
    public required FileName FileName { get; init; }
    public required string Url { get; init; }
    public DateTime Timestamp { get; init; } = DateTime.Now;
    
    public bool Equals(RecentFile other)
    {
        if (other == null) return false;

        if (ReferenceEquals(this, other)) return true;

        return Source == other.Source && Url == other.Url;
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;

        if (ReferenceEquals(this, obj)) return true;

        if (obj.GetType() != this.GetType()) return false;

        return Equals((RecentFile)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Source is multiplied before the XOR with Url's hash. unchecked lets the product wrap
            // rather than throw.
            return ((int)Source * 397) ^ Url.GetHashCode();
        }
    }
}
