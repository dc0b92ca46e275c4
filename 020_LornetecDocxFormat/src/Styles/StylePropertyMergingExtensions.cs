using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format.Elements;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Format.Styles
{
	internal static class StylePropertyMergingExtensions
	{
		/// <summary>
		/// <p>
		/// The paragraph resolution process shall apply the style properties
		/// in the following order of precedence:
		/// </p>
		/// <ol>
		/// <li>Direct paragraph formatting</li>
		/// <li>Character style (rStyle value) applied to paragraph mark</li>
		/// <li>Paragraph style definition</li>
		/// <li>Numbering definition paragraph properties</li>
		/// <li>Document defaults paragraph properties</li>
		/// </ol>
		/// <p>
		/// The run resolution process shall apply the style properties
		/// in the following order of precedence:
		/// </p>
		/// <ol>
		/// <li>Direct run formatting</li>
		/// <li>Run Style</li>
		/// <li>Paragraph style run properties (i.e. the rPr element of the pStyle)</li>
		/// <li>Table style run properties</li>
		/// <li>Numbering level definition and associated character style</li>
		/// <li>Document defaults for character run properties</li>
		/// </ol>
		/// <param name="left">Properties in parent style.</param>
		/// <param name="right">Properties in child style</param>
		/// <param name="docDefaults">The docDefaults style can be provided as a reference
		/// if any properties are missing from the style properties of <paramref name="left"/> and
		/// <paramref name="right"/>.</param>
		/// <param name="mergingMethod">Specifies how toggle properties from <paramref name="left"/> and <paramref name="right"/> are merged.
		/// </param>
		/// <returns>New container with <paramref name="right"/> overriding properties in <paramref name="left"/>.</returns>
		public static IEnumerable<StyleProperty> Merge(
			StylePropertiesContainer? left,
			StylePropertiesContainer? right,
			StylePropertiesContainer? docDefaults,
			MergeStylePropertiesMethod mergingMethod)
		{
			foreach ((StyleProperty? l, StyleProperty? r, StyleProperty? d) in ZipWithDocDefaults(left, right, docDefaults))
			{
				StyleProperty? resultProperty;
				// We merge toggle properties separately because their semantics are different.
				if ((l ?? r ?? d) is ToggleProperty)
				{
					// When neither style sets a toggle, it comes only from docDefaults; casting it
					// with "as" still yields a toggle for the merge.
					resultProperty = MergeToggle(l as ToggleProperty, r as ToggleProperty, d as ToggleProperty, mergingMethod);
				}
				else
				{
					resultProperty = MergeNonToggle(l, r, d, mergingMethod);
				}

				// A null result means no source had this property, so it is left out of the merged
				// output.
				if (resultProperty != null)
					yield return resultProperty;
			}
		}

		private static IEnumerable<(StyleProperty? left, StyleProperty? right, StyleProperty? docDefaults)>
			ZipWithDocDefaults(
				StylePropertiesContainer? left,
				StylePropertiesContainer? right,
				StylePropertiesContainer? docDefaults)
		{
			IEnumerable<int> unionedIndices = (left?.Indices ?? new HashSet<int>())
				.Union(right?.Indices ?? new HashSet<int>())
				.Union(docDefaults?.Indices ?? new HashSet<int>())
				.Ordered();

			// Each tuple holds what each container has at one index, with null where a container
			// lacks it, in ascending index order.
			return unionedIndices.Select(index => (
				left?.GetFromIndex(index),
				right?.GetFromIndex(index),
				docDefaults?.GetFromIndex(index)));
		}

		private static StyleProperty? MergeToggle(ToggleProperty? left, ToggleProperty? right, ToggleProperty? docDefaults, MergeStylePropertiesMethod mergingMethod)
		{
			switch (mergingMethod)
			{
				case MergeStylePropertiesMethod.WithinStyleChain:
				case MergeStylePropertiesMethod.DirectStyling:
					// Within one chain level or for direct formatting the child value replaces the
					// parent's and does not flip it.
					return right ?? left;

				case MergeStylePropertiesMethod.AcrossStyleChain:
					// Across the chain toggles XOR, so a side missing the property takes the
					// document default instead. For example, bold on in parent and on in child
					// gives off; if both sides are missing, both default to the same value and the
					// result is off.
					return Merge(left ?? docDefaults, right ?? docDefaults);
				default:
					throw new ArgumentOutOfRangeException(nameof(mergingMethod));
			}
		}

		private static StyleProperty? MergeNonToggle(StyleProperty? left, StyleProperty? right, StyleProperty? docDefaults, MergeStylePropertiesMethod mergingMethod)
		{
			switch (mergingMethod)
			{
				case MergeStylePropertiesMethod.WithinStyleChain:
				case MergeStylePropertiesMethod.DirectStyling:
					return Merge(left, right);
				case MergeStylePropertiesMethod.AcrossStyleChain:
					// Defaults go first so the parent, and then the child, override them.
					return Merge(Merge(docDefaults, left), right);
				default:
					throw new ArgumentOutOfRangeException(nameof(mergingMethod));
			}
		}

		/// <summary>
		/// With only one side present it is returned unchanged; the property's own Merge runs only
		/// when both exist.
		/// </summary>
		private static StyleProperty? Merge(StyleProperty? a, StyleProperty? b)
		{
			if (a != null && b != null)
			{
				return a.Merge(b);
			}

			return a ?? b;
		}
	}
}
