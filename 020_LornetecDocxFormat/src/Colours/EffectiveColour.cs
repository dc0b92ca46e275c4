/*
 * Works out the colours a text run is drawn with. The background comes from the run's own shading
 * first. Failing that, it comes from the first enclosing paragraph, table cell, shape or VML shape
 * that supplies one, with the search stopping at pict or drawing containers. The last fallback is
 * the theme's document background. The text colour comes from an explicit run colour, otherwise it
 * is picked to contrast with that background.
 */
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Color = System.Drawing.Color;

namespace Lornetec.Docx.Format.Colours
{
	public static class EffectiveColour
	{
		delegate Color? EffectiveColourResolver(
			ThemeCache theme,
			EffectiveStyleDefinitionsCache cache,
			IReadOnlyXElement parent);

		/// <summary>
		/// Ancestors at or beyond these containers are not searched, so shading outside a drawing
		/// or picture does not carry through to text inside it.
		/// </summary>
		static readonly XName[] NoBackgroundContainers = [
			XNames.W.pict,
			XNames.W.drawing
		];

		static readonly Dictionary<XName, EffectiveColourResolver> DefaultBackgroundResolvers = new() {
			{ XNames.W.p, (theme, cache, parent) => {
				// Paragraphs use the effective properties from the styles cache, whereas the table
				// cell resolver below reads only the cell's direct tcPr shading.
				if(cache.GetEffectiveParagraphProperties(parent).TryGet<Shd>(out var shading))
				{
					return shading.Extract(theme);
				}

				return null;
			} },
			{ XNames.W.tc , (theme, cache, parent) => {
				var shd = parent.Element(XNames.W.tcPr)
					?.Element(XNames.W.shd);

				if(shd == null)
				{
					return null;
				}

				return shd.ExtractShading(theme);
			} },
			{ XNames.WPS.wsp, (theme, cache, parent) => {
				var fill = parent.Element(XNames.WPS.spPr)
					?.Element(XNames.A.solidFill);

				if(fill != null)
				{
					return fill.ExtractColour(theme);
				}

				return null;
			} },
			{ XNames.VML.shape, (theme, cache, parent) => {
				var value = parent.Attribute(XNames.VMLUnprefixed.fillcolor)?.Value;

				if(value == null)
				{
					return null;
				}

				// Only the first space-separated token of fillcolor is used. It is tried as a
				// theme colour name before being parsed as a colour value.
				value = value.Split(' ').First();

				if(theme.TryGetValue(value, out var colour))
				{
					return colour;
				}

				if (ColorExtensions.TryParseColor(value, out colour))
				{
					return colour;
				}

				return null;
			} }
		};

		public static Color GetEffectiveTextColour(
			ThemeCache cache,
			RunProperties properties,
			Color background)
		{
			if (properties.TryGet<Styles.Color>(out var colour)
				&& colour.Extract(cache) is Color result)
			{
				return result;
			}

			// With no explicit colour, a background whose luminance is below 0.25 gets the default
			// background colour as its text colour, so the text contrasts. Any other background
			// gets the default text colour.
			if (ColourDefinitionResolver.HslColour.From(background).Lum < 0.25)
			{
				return SystemColours.DefaultBackground;
			}

			return SystemColours.DefaultText;
		}

		public static Color GetEffectiveBackgroundColour(
			ThemeCache theme,
			EffectiveStyleDefinitionsCache cache,
			RunProperties runProps,
			IReadOnlyXElement run)
		{
			if (runProps.TryGet<Shd>(out var shd)
				&& shd.Extract(theme) is Color result)
			{
				return result;
			}

			// Ancestors are tried in the order Ancestors yields them, and the first non-null
			// colour wins. Elements with no resolver yield null and are skipped.
			var resolved = run.Ancestors()
				.TakeWhile(p => !p.Name.IsAnyOf(NoBackgroundContainers))
				.Select(p => ResolveCore(theme, cache, p))
				.WhereNotNull()
				.FirstOrDefault();

			if(resolved != null)
			{
				return resolved.Value;
			}

			return theme.DocumentBackground;
		}

		static Color? ResolveCore(ThemeCache theme, EffectiveStyleDefinitionsCache cache, IReadOnlyXElement element)
		{
			if (DefaultBackgroundResolvers.TryGetValue(element.Name, out var resolver))
			{
				return resolver(theme, cache, element);
			}

			return default;
		}

		public static Color? ExtractHighlight(Highlight highlight)
		{
			var colourAttr = highlight.Attribute(XNames.W.val);

			if(colourAttr == null)
			{
				return default;
			}

			return colourAttr.ParseHighlightVal();
		}

		/// <summary>
		/// Mirrors the Highlight overload for a raw element: a missing val gives null rather than a
		/// colour.
		/// </summary>
		public static Color? ExtractHighlight(IReadOnlyXElement highlight)
		{
			var colourAttr = highlight.Attribute(XNames.W.val);

			if(colourAttr == null)
			{
				return default;
			}

			return colourAttr.ParseHighlightVal();
		}
	}
}
