using System;

namespace Lornetec.CompareTool.ComparisonDisplay;

/// <summary>
/// Identity of one shell tab. Compared by reference; <see cref="Id"/> is the value to compare
/// when two instances must be matched across a message.
/// </summary>
public sealed class TabId : IEquatable<TabId>
{
    public Guid Id { get; } = Guid.NewGuid();

    public bool Equals(TabId other) => ReferenceEquals(this, other);

    public override string ToString() => Id.ToString();
}
