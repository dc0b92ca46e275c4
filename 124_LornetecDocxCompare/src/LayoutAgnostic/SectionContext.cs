using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Lornetec.Docx.Format.Numbering.Ordinals;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic
{
	/// <summary>
	/// The page and column geometry that constrains a paragraph: the usable page width, the
	/// narrowest effective column, and whether the section lays out more than one column.
	/// </summary>
	internal readonly record struct SectionContext(
		int SectionWidthTwips,
		int MinColumnTwips,
		bool IsMultiColumn,
		OrdinalFormat? PageNumberFormat = null)
	{
		/// <summary>
		/// The page width available at a paragraph: the section width less the paragraph's
		/// left and right indents.
		/// </summary>
		public int EffectiveWidthFor(IReadOnlyXElement paragraph)
		{
			// Reads w:left/w:right first and falls back to the bidi-neutral w:start/w:end.
			var indent = paragraph.Element(XNames.W.pPr)?.Element(XNames.W.ind);
			int tabbed = SectionWidthTwips
				- ParseTwips(indent, XNames.W.left, XNames.W.start) - ParseTwips(indent, XNames.W.right, XNames.W.end);
			// Indents wider than the section would give a negative width; clamped to 0.
			return System.Math.Max(0, tabbed);
		}

		/// <summary>
		/// The first attribute name wins; the second is read only when the first is absent.
		/// </summary>
		private static int ParseTwips(IReadOnlyXElement element, XName left, XName start)
		{
			string value = element?.Attribute(left)?.Value ?? element?.Attribute(start)?.Value;
			// An absent or non-integer value counts as no indent.
			return ParseTwips(value) ?? 0;
		}

		internal static int? ParseTwips(string value) =>
			int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int twips)
				? twips
				: null;
	}

	/// <summary>
	/// Geometry for every paragraph of an XML tree, resolved from its enclosing
	/// <c>w:sectPr</c>; body paragraphs outside a section use the document defaults.
	/// </summary>
	internal sealed class SectionContextMap
	{
		/// <summary>
		/// 12240 twips is an 8.5-inch page; with 1440-twip (1-inch) margins this leaves 9360
		/// usable.
		/// </summary>
		private const int DefaultSectionWidthTwips = 12240;
		private const int DefaultMargin = 1440;
		private const int DefaultColumnSpace = 720;

		private readonly Dictionary<IReadOnlyXElement, SectionContext> contexts = new();
		/// <summary>
		/// Paragraphs not found in the map, including those from another tree, fall back to these
		/// defaults.
		/// </summary>
		private readonly SectionContext defaultContext = FromSectPr(null);

		public SectionContext Get(IReadOnlyXElement paragraph) =>
			contexts.TryGetValue(paragraph, out var context) ? context : defaultContext;

		public static SectionContextMap Build(IReadOnlyXElement body)
		{
			var map = new SectionContextMap();
			if (body == null)
				return map;

			// Walk the body backward: a paragraph belongs to the section described by the
			// next break below it (or the body's final sectPr).
			var context = FromSectPr(body.Element(XNames.W.sectPr));
			// Descendants includes paragraphs nested in tables, which take the same section as
			// surrounding body text.
			foreach (var paragraph in body.Descendants(XNames.W.p).Reverse())
			{
				var sectPr = paragraph.Element(XNames.W.pPr)?.Element(XNames.W.sectPr);
				// A paragraph carrying a break ends its own section, so it takes the new context
				// before being recorded.
				if (sectPr is not null)
					context = FromSectPr(sectPr);

				map.contexts[paragraph] = context;
			}

			return map;
		}

		/// <summary>
		/// The section's page-number format (<c>w:pgNumType w:fmt</c>), or null for an
		/// absent section or an absent/unknown format.
		/// </summary>
		public static OrdinalFormat? PageNumberFormat(IReadOnlyXElement sectPr)
		{
			string fmt = sectPr?.Element(XNames.W.pgNumType)?.Attribute(XNames.W.fmt)?.Value;
			// Case-insensitive parse maps the schema's camelCase values onto the enum names.
			return fmt != null && Enum.TryParse<OrdinalFormat>(fmt, ignoreCase: true, out var result) ? result : null;
		}

		private SectionContextMap()
		{
		}

		private static SectionContext FromSectPr(IReadOnlyXElement sectPr)
		{
			var pgSz = sectPr?.Element(XNames.W.pgSz);
			int pageWidth = SectionContext.ParseTwips(pgSz?.Attribute(XNames.W.w)?.Value)
				?? DefaultSectionWidthTwips;

			var margins = sectPr?.Element(XNames.W.pgMar);
			int marginLeft = SectionContext.ParseTwips(margins?.Attribute(XNames.W.left)?.Value) ?? DefaultMargin;
			int marginRight = SectionContext.ParseTwips(margins?.Attribute(XNames.W.right)?.Value) ?? DefaultMargin;

			// Margins wider than the page clamp the width to 0.
			int sectionWidth = System.Math.Max(0, pageWidth - marginLeft - marginRight);
			var pageNumberFormat = PageNumberFormat(sectPr);

			var cols = sectPr?.Element(XNames.W.cols);
			int explicitCount = SectionContext.ParseTwips(cols?.Attribute(XNames.W.num)?.Value) ?? 1;
			var cells = cols?.Elements(XNames.W.col).ToList();

			// Explicit per-column widths override w:num; the widest becomes the section width and
			// the narrowest the minimum.
			if (cells is { Count: > 1 })
			{
				var widths = cells
					.Select(col => SectionContext.ParseTwips(col.Attribute(XNames.W.w)?.Value) ?? 0)
					.Where(width => width > 0)
					.ToList();

				// When no column gives a positive width, both fall back to the full section width.
				int max = widths.Count > 0 ? widths.Max() : sectionWidth;
				int min = widths.Count > 0 ? widths.Min() : sectionWidth;
				return new SectionContext(max, min, IsMultiColumn: true, pageNumberFormat);
			}

			if (explicitCount > 1)
			{
				int space = SectionContext.ParseTwips(cols?.Attribute(XNames.W.space)?.Value) ?? DefaultColumnSpace;
				// Equal columns share the width after the gaps: 9360 with 2 columns and 720 space
				// gives (9360 - 720) / 2 = 4320.
				int column = System.Math.Max(0, (sectionWidth - (explicitCount - 1) * space) / explicitCount);
				return new SectionContext(column, column, IsMultiColumn: true, pageNumberFormat);
			}

			return new SectionContext(sectionWidth, sectionWidth, IsMultiColumn: false, pageNumberFormat);
		}
	}
}
