/*
 * Pair of positions, Left and Right, ordered by Left and then by Right. A Key can be shifted by
 * another Key, by an int, or by an Operation's text lengths, so adding Operations in sequence
 * accumulates how far each side has advanced.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace Lornetec.Collections;

[PublicAPI]
public readonly struct Key
    : IComparable<Key>, IEquatable<Key>
{
    public readonly int Left;
    public readonly int Right;

    /// <summary>
    /// Sentinel (-1, -1), which sorts before any Key whose parts are non-negative.
    /// </summary>
    public static readonly Key Null = new(-1, -1);

    public Key(int left, int right)
    {
        Left = left;
        Right = right;
    }

    public void Deconstruct(out int left, out int right)
    {
        left = Left;
        right = Right;
    }

    public static Key operator +(Key x, Key y)
    {
        return new Key(x.Left + y.Left, x.Right + y.Right);
    }

    public static Key operator -(Key x, Key y)
    {
        return new Key(x.Left - y.Left, x.Right - y.Right);
    }

    /// <summary>
    /// An Eq advances both sides by its text length; any other Op, Move included, advances Left by
    /// the deleted text and Right by the inserted text. Example: (10, 20) plus a DelIns of "abc"
    /// for "de" gives (13, 22).
    /// </summary>
    public static Key operator +(Key x, Operation y)
    {
        if (y.Op != Op.Eq) {
            return new Key(x.Left + y.Del.Length, x.Right + y.Ins.Length);
        }
        var delta = y.Eq.Length;
        return new Key(x.Left + delta, x.Right + delta);
    }

    /// <summary>
    /// Inverse of the Operation addition above, so (13, 22) minus that same DelIns returns (10,
    /// 20).
    /// </summary>
    public static Key operator -(Key x, Operation y)
    {
        if (y.Op != Op.Eq) {
            return new Key(x.Left - y.Del.Length, x.Right - y.Ins.Length);
        }
        var delta = y.Eq.Length;
        return new Key(x.Left - delta, x.Right - delta);
    }

    /// <summary>
    /// Shifts both sides by k, so (3, 7) + 2 gives (5, 9).
    /// </summary>
    public static Key operator +(Key key, int k)
    {
        return key + new Key(k, k);
    }

    /// <summary>
    /// Anything that is not a Key, null included, reports this Key as the greater one.
    /// </summary>
    public int CompareTo([AllowNull] object obj)
    {
        if (obj is not Key key) {
            return 1;
        }

        return CompareTo(key);
    }

    /// <summary>
    /// Compares Left first and uses Right only to break a tie, so (1, 9) &lt; (2, 0) and (2, 0)
    /// &lt; (2, 1).
    /// </summary>
    public int CompareTo(Key other)
    {
        var c = Left.CompareTo(other.Left);
        if (c == 0) {
            return Right.CompareTo(other.Right);
        }

        return c;
    }

    public static bool operator <(Key x, Key y)
    {
        return x.CompareTo(y) < 0;
    }

    public static bool operator <=(Key x, Key y)
    {
        return x.CompareTo(y) <= 0;
    }

    public static bool operator >(Key x, Key y)
    {
        return x.CompareTo(y) > 0;
    }

    public static bool operator >=(Key x, Key y)
    {
        return x.CompareTo(y) >= 0;
    }

    /// <summary>
    /// Equal Keys share Left + Right, so this stays consistent with Equals; (1, 2) and (2, 1)
    /// collide.
    /// </summary>
    public override int GetHashCode()
    {
        return Left + Right;
    }

    public override bool Equals(object? obj)
    {
        if (obj is Key key) {
            return Equals(key);
        }

        return false;
    }

    public bool Equals(Key other)
    {
        return Left == other.Left && Right == other.Right;
    }

    public static bool operator ==(Key x, Key y)
    {
        return x.Equals(y);
    }

    public static bool operator !=(Key x, Key y)
    {
        return !x.Equals(y);
    }

    public override string ToString()
    {
        return $"({Left}, {Right})";
    }
}
