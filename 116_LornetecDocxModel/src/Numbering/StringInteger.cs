/*
 * Only the integer is stored; AsStr builds the invariant-culture string on every call. Implicit
 * conversions let a string or an int be passed wherever a StringInteger is expected.
 */
using System;
using System.Globalization;

namespace Lornetec.Docx.Model.Numbering
{
	/// <summary>
	/// Represent a value as both a String and an Integer so we don't have to convert back and forth all the time.
	/// </summary>
	public sealed class StringInteger : IEquatable<StringInteger>
	{
		readonly int asInt;

		public int AsInt() => asInt;
		public string AsStr() => asInt.ToString(CultureInfo.InvariantCulture);

		StringInteger(int value)
			=> this.asInt = value;

		static StringInteger From(int value)
			=> new(value);

		/// <summary>
		/// int.Parse throws on null, non-numeric or out-of-range text, so a bad string fails at
		/// conversion.
		/// </summary>
		static StringInteger From(string value)
			=> new(int.Parse(value, CultureInfo.InvariantCulture));

		public static implicit operator StringInteger(string value)
			=> From(value);

		public static implicit operator StringInteger(int value)
			=> From(value);

		/// <summary>
		/// Both outward conversions dereference value, so converting a null StringInteger throws.
		/// </summary>
		public static implicit operator string(StringInteger value)
			=> value.AsStr();

		public static implicit operator int(StringInteger value)
			=> value.AsInt();

		/// <summary>
		/// A null other yields false, because comparing an int with a null int? is false.
		/// </summary>
		public bool Equals(StringInteger? other)
			=> asInt == (other?.asInt);

		public override bool Equals(object? obj)
			=> (object)this == obj || (obj is StringInteger other && Equals(other));

		public override int GetHashCode()
			=> asInt;

		/// <summary>
		/// Goes through object.Equals, so two nulls are equal and a single null gives false without
		/// calling the instance method.
		/// </summary>
		public static bool operator ==(StringInteger lhs, StringInteger rhs)
			=> object.Equals(lhs, rhs);

		public static bool operator !=(StringInteger lhs, StringInteger rhs)
			=> !object.Equals(lhs, rhs);
	}
}
