/*
 * Maps each toggle element name to a constructor, so Merge can rebuild a concrete toggle from just
 * a name and a bool.
 */
using System;
using System.Collections.Generic;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles
{
	internal static class TogglePropertyFactory
	{
		/// <summary>
		/// Filled once in the static constructor and only read after that.
		/// </summary>
		private static readonly Dictionary<XName, Func<bool, ToggleProperty>> Lookup;

		/// <summary>
		/// Throws KeyNotFoundException for a name not in the table, so each toggle kind that can
		/// reach Merge needs an entry here.
		/// </summary>
		public static ToggleProperty Create(XName name, bool value) => Lookup[name](value);

		static TogglePropertyFactory()
		{
			Lookup = new Dictionary<XName, Func<bool, ToggleProperty>>
			{
				{ XNames.W.b, value => new Bold(value) },
				{ XNames.W.bCs, value => new BoldComplexScript(value) },
				{ XNames.W.caps, value => new Caps(value) },
				{ XNames.W.emboss, value => new Emboss(value) },
				{ XNames.W.i, value => new Italic(value) },
				{ XNames.W.iCs, value => new ItalicComplexScript(value) },
				{ XNames.W.imprint, value => new Imprint(value) },
				{ XNames.W.outline, value => new Outline(value) },
				{ XNames.W.shadow, value => new Shadow(value) },
				{ XNames.W.smallCaps, value => new SmallCaps(value) },
				{ XNames.W.strike, value => new Strike(value) },
				{ XNames.W.vanish, value => new Vanish(value) },

				{ XNames.W15.collapsed, value => new Collapsed(value) },
				{ XNames.W14.cntxtAlts, value => new CntxtAlts(value) },
			};
		}
	}
}
