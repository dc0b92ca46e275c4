/*
 * Stores style properties keyed by an integer slot that the subclass's Ordering assigns to each
 * property kind, so a container holds at most one property per slot. Typed lookups go through
 * Ordering.Of<T>() to find the slot. Enumeration and hashing walk the slots in ascending index,
 * and ZipProperties lines two containers up slot by slot. Two containers are equal when they have
 * the same runtime type and the same properties in the same slots.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Docx.Format.Elements;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles
{
	/// <summary>
	/// Contains a set of <see cref="StyleProperty"/>s.
	/// </summary>
	public abstract class StylePropertiesContainer : IReadOnlyStyleProperties, IEquatable<StylePropertiesContainer>
	{
		/// <summary>
		/// Keys are Ordering indices and each value is the property held in that slot.
		/// </summary>
		protected readonly Dictionary<int, StyleProperty> Children;

		/// <summary>
		/// Maps a property or property type to its slot index; the dictionary keys, every typed
		/// lookup and the order of Properties all depend on it.
		/// </summary>
		internal abstract Ordering Ordering { get; }

		/// <summary>
		/// Sorts by index on each enumeration, so the order follows Ordering and not the order in
		/// which properties were added.
		/// </summary>
		public IEnumerable<StyleProperty> Properties =>
			Children
				.OrderBy(pair => pair.Key)
				.Select(pair => pair.Value);

		/// <summary>
		/// Builds a new set on each access, so a caller can change it without touching Children.
		/// </summary>
		public HashSet<int> Indices => Children.Keys.ToHashSet();

		protected StylePropertiesContainer()
		{
			Children = new Dictionary<int, StyleProperty>();
		}

		protected StylePropertiesContainer(StylePropertiesContainer other)
		{
			Children = other.Children.Copy();
		}

		public abstract XElement ToXElement();

		/// <summary>
		/// Takes the union of the indices of two <see cref="StylePropertiesContainer"/>s,
		/// and returns pairs of the properties associated with each,
		/// ordered by ascending index.
		/// </summary>
		/// <param name="left">A container (can be null).</param>
		/// <param name="right">A container (can be null).</param>
		/// <returns>Pairs of corresponding style properties ordered by index.</returns>
		public static IEnumerable<(StyleProperty left, StyleProperty right)> ZipProperties(
			StylePropertiesContainer left,
			StylePropertiesContainer right)
		{
			// A null container counts as empty; for example, left slots {1,3} and right slots
			// {3,5} give 1, 3, 5.
			IEnumerable<int> unionedIndices = (left?.Indices ?? new HashSet<int>())
				.Union(right?.Indices ?? new HashSet<int>())
				.Ordered();

			// A slot that only one side holds yields null for the other side, such as (left
			// property, null) for index 1 in the example above.
			return unionedIndices.Select(index => (
				left?.GetFromIndex(index)!,
				right?.GetFromIndex(index)!));
		}

		private void AddAlreadyOrdered(StyleProperty style)
		{
			int index = Ordering.Of(style);
			// Dictionary.Add throws if the slot is already filled, so a second property of the
			// same kind is rejected rather than replacing the first.
			Children.Add(index, style);
		}

		internal StyleProperty? GetFromIndex(int index) => Children.ValueOrDefault(index);

		public T Get<T>()
			where T : StyleProperty
		{
			int index = Ordering.Of<T>();
			// Throws KeyNotFoundException when no property of type T is held; use
			// GetValueOrDefault or TryGet when it may be absent.
			return (T)Children[index];
		}

		public T? GetValueOrDefault<T>()
			where T : StyleProperty
		{
			int index = Ordering.Of<T>();
			// Returns null both when the slot is empty and when the stored value is not a T.
			return Children.ValueOrDefault(index) as T;
		}

		public bool TryGet<T>([NotNullWhen(true)] out T? styleProperty)
			where T : StyleProperty
		{
			int index = Ordering.Of<T>();
			if (Children.TryGetValue(index, out StyleProperty? prop))
			{
				styleProperty = (T)prop;
				return true;
			}

			styleProperty = null;
			return false;
		}

		public bool Contains<T>(T property)
			where T : StyleProperty
		{
			// Finds the slot from the given property's kind and then requires it to equal the
			// stored value, so a held property of the same kind with a different value gives
			// false.
			int index = Ordering.Of(property);
			return object.Equals(property, Children.ValueOrDefault(index));
		}

		public bool Contains<T>()
			where T : StyleProperty
		{
			int index = Ordering.Of<T>();
			// Checks only that the slot is filled, whatever its value.
			return Children.ContainsKey(index);
		}

		#region [Rule: Equality of numerical representations]

		public override bool Equals(object? obj)
		{
			return obj is StylePropertiesContainer container && this.Equals(container);
		}

		public bool Equals(StylePropertiesContainer? other)
		{
			// Both sides are sorted by key before comparing, so dictionary enumeration order
			// cannot make equal containers differ.
			return
				other != null
				&& this.GetType() == other.GetType()
				&& other.Children.OrderBy(pair => pair.Key).SequenceEqual(this.Children.OrderBy(pair => pair.Key));
		}

		public override int GetHashCode()
		{
			// Hashes the properties in index order, matching the ordered comparison in Equals.
			return HashingHelper.CombineHashables(this.Properties);
		}

		public static bool operator ==(StylePropertiesContainer? lhs, StylePropertiesContainer? rhs)
		{
			// object.Equals handles nulls and reference identity before it calls the overridden
			// Equals.
			return object.Equals(lhs, rhs);
		}

		public static bool operator !=(StylePropertiesContainer? lhs, StylePropertiesContainer? rhs)
		{
			return !object.Equals(lhs, rhs);
		}

		#endregion
	}
}
