/*
 * Holds an integer that converts implicitly to and from both int and its invariant-culture decimal
 * string, with value equality. Conversion from a string parses it and throws on text that is not a
 * valid Int32.
 */
namespace Lornetec.Docx.Format.Numbering;

using System;
using System.Globalization;

public sealed class StringInteger : IEquatable<StringInteger>
{
    private readonly int _value;

    public int AsInt() => this._value;

    public string AsStr() =>
        this._value.ToString(CultureInfo.InvariantCulture);

    private StringInteger(int value) => this._value = value;

    private static StringInteger From(int value) =>
        new StringInteger(value);

    /// <summary>
    /// Parsing uses the invariant culture with the Integer style, which permits a leading sign and
    /// surrounding whitespace; bad text or out-of-range values raise the usual Int32.Parse
    /// exceptions.
    /// </summary>
    private static StringInteger From(string value) =>
        new StringInteger(
            Int32.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture)
        );

    /// <summary>
    /// This is a debugging form; AsStr or the string conversion gives the bare number.
    /// </summary>
    public override String ToString() => $"StringInteger({this._value})";

    public static implicit operator StringInteger(string value) =>
        From(value);

    public static implicit operator StringInteger(int value) =>
        From(value);

    public static implicit operator string(StringInteger value) =>
        value.AsStr();

    public static implicit operator int(StringInteger value) =>
        value.AsInt();

    /// <summary>
    /// Comparing with null yields false, because an int is never equal to a null int?.
    /// </summary>
    public bool Equals(StringInteger? other) =>
        _value == other?._value;

    public override bool Equals(object? obj) =>
        ReferenceEquals(this, obj) ||
        obj is StringInteger value && Equals(value);

    public override int GetHashCode() => _value;

    /// <summary>
    /// Routing through object.Equals makes two nulls equal and a null never equal to an instance.
    /// </summary>
    public static bool operator ==(StringInteger? lhs, StringInteger? rhs) =>
        object.Equals(lhs, rhs);

    public static bool operator !=(StringInteger? lhs, StringInteger? rhs) =>
        !object.Equals(lhs, rhs);
}

public static class StringIntegerExtensions
{
    public static StringInteger AsStringInteger(this string s) =>
        s;
}
