/*
 * Applies one DrawingML colour transform element, such as alpha, lumMod or tint, to a colour and
 * returns the adjusted colour. ApplyTransform looks up the element's name in a static table of
 * small functions, each taking the colour so far and the element. The alpha, red, green and blue
 * entries come from three factory methods that set, scale or offset a single byte. The hue,
 * saturation and luminance entries round-trip the colour through HslColour. Every entry that reads
 * a val attribute returns the incoming colour unchanged when that attribute is missing or fails to
 * parse.
 */
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using static Lornetec.Docx.Format.Colours.ColourDefinitionResolver;

namespace Lornetec.Docx.Format.Colours
{
	static class ColourTransformResolver
	{
		/// <summary>
		/// Signature shared by every table entry: the colour built up so far, and the transform
		/// element that carries its parameters.
		/// </summary>
		delegate Color ColourTransform(
			Color source,
			IReadOnlyXElement operation);

		/// <summary>
		/// Keyed by element name. The gamma, comp, inv, invGamma and gray entries ignore the
		/// element entirely and need no val attribute.
		/// </summary>
		static readonly Dictionary<XName, ColourTransform> ColourSourceMap = new() {
			{ XNames.A.alpha, WithData((source, element) => Color.FromArgb(element, source.R, source.G, source.B)) },
			{ XNames.A.alphaMod, WithDataTransform(element => element.A, (source, element) => Color.FromArgb(element, source.R, source.G, source.B)) },
			{ XNames.A.alphaOff, WithDataOffset(element => element.A, (source, element) => Color.FromArgb(element, source.R, source.G, source.B)) },

			{ XNames.A.blue, WithData((source, element) => Color.FromArgb(source.A, source.R, source.G, element)) },
			{ XNames.A.blueMod, WithDataTransform(element => element.B, (source, element) => Color.FromArgb(source.A, source.R, source.G, element)) },
			{ XNames.A.blueOff, WithDataOffset(element => element.B, (source, element) => Color.FromArgb(source.A, source.R, source.G, element)) },

			{ XNames.A.green, WithData((source, element) => Color.FromArgb(source.A, source.R, element, source.B)) },
			{ XNames.A.greenMod, WithDataTransform(element => element.G, (source, element) => Color.FromArgb(source.A, source.R, element, source.B)) },
			{ XNames.A.greenOff, WithDataOffset(element => element.G, (source, element) => Color.FromArgb(source.A, source.R, element, source.B)) },

			{ XNames.A.red, WithData((source, element) => Color.FromArgb(source.A, element, source.G, source.B)) },
			{ XNames.A.redMod, WithDataTransform(element => element.R, (source, element) => Color.FromArgb(source.A, element, source.G, source.B)) },
			{ XNames.A.redOff, WithDataOffset(element => element.R, (source, element) => Color.FromArgb(source.A, element, source.G, source.B)) },

			{ XNames.A.hue, (source, element) => {
				if(!int.TryParse(element.Attribute(XNames.DMLUnprefixed.val)?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
				{
					return source;
				}

				// The val is in 60000ths of a degree and is divided as an integer, so 5400000 sets
				// the hue to 90 degrees.
				var hue = value / 60000;

				return HslColour.From(source)
					.WithHue(hue)
					.ToSrgb();
			} },

			{ XNames.A.hueMod, (source, element) => {
				if(!(element.Attribute(XNames.DMLUnprefixed.val)?.Value.TryParsePercentage(out var value) ?? false))
				{
					return source;
				}

				var hsl = HslColour.From(source);

				// Scales the current hue rather than replacing it, so a parsed factor of 0.5 turns
				// a 120 degree hue into 60.
				return hsl.WithHue(hsl.Hue * value)
					.ToSrgb();
			} },

			{ XNames.A.hueOff, (source, element) => {
				if(!int.TryParse(element.Attribute(XNames.DMLUnprefixed.val)?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
				{
					return source;
				}

				var hsl = HslColour.From(source);

				// The offset is an angle in 60000ths of a degree, like hue: 5400000 adds 90 degrees.
				return hsl.WithHue(hsl.Hue + value / 60000d).ToSrgb();
			} },

			{ XNames.A.lum, (source, element) => {
				if(!(element.Attribute(XNames.DMLUnprefixed.val)?.Value.TryParsePercentage(out var value) ?? false))
				{
					return source;
				}

				return HslColour.From(source)
					.WithLum(value)
					.ToSrgb();
			} },

			{ XNames.A.lumMod, (source, element) => {
				if(!(element.Attribute(XNames.DMLUnprefixed.val)?.Value.TryParsePercentage(out var value) ?? false))
				{
					return source;
				}

				var hsl = HslColour.From(source);
				// Multiplies luminance, so a parsed factor of 0.75 on a luminance of 0.4 gives
				// 0.3.
				return hsl.WithLum(hsl.Lum * value)
					.ToSrgb();
			} },

			{ XNames.A.lumOff, (source, element) => {
				if(!(element.Attribute(XNames.DMLUnprefixed.val)?.Value.TryParsePercentage(out var value) ?? false))
				{
					return source;
				}

				var hsl = HslColour.From(source);
				// Adds the parsed value to the current luminance instead of scaling it; satOff
				// below follows the same pattern for saturation.
				return hsl.WithLum(hsl.Lum + value)
					.ToSrgb();

			} },

			{ XNames.A.sat, (source, element) => {
				if(!(element.Attribute(XNames.DMLUnprefixed.val)?.Value.TryParsePercentage(out var value) ?? false))
				{
					return source;
				}

				return HslColour.From(source)
					.WithSat(value)
					.ToSrgb();
			} },

			{ XNames.A.satMod, (source, element) => {
				if(!(element.Attribute(XNames.DMLUnprefixed.val)?.Value.TryParsePercentage(out var value) ?? false))
				{
					return source;
				}

				var hsl = HslColour.From(source);
				return hsl.WithSat(hsl.Sat * value)
					.ToSrgb();
			} },

			{ XNames.A.satOff, (source, element) => {
				if(!(element.Attribute(XNames.DMLUnprefixed.val)?.Value.TryParsePercentage(out var value) ?? false))
				{
					return source;
				}

				var hsl = HslColour.From(source);
				return hsl.WithSat(hsl.Sat + value)
					.ToSrgb();
			} },

			{ XNames.A.gamma, (source, element) => source.Gamma() },
			{ XNames.A.comp, (source, element) => source.Complement() },
			{ XNames.A.inv, (source, element) => source.Inverse() },
			{ XNames.A.invGamma, (source, element) => source.InverseGamma() },

			{ XNames.A.shade, (source, element) =>  {
				if(!(element.Attribute(XNames.DMLUnprefixed.val)?.Value.TryParsePercentage(out var value) ?? false))
				{
					return source;
				}

				// Shade and Tint receive the parsed percentage directly, and the channel
				// arithmetic is done inside those Color extensions.
				return source.Shade(value);
			} },
			{ XNames.A.tint, (source, element) =>  {
				if (!(element.Attribute(XNames.DMLUnprefixed.val)?.Value.TryParsePercentage(out var value) ?? false))
				{
					return source;
				}

				return source.Tint(value);
			} },
			{ XNames.A.gray, (source, element) => source.Grayscale() },
		};

		/// <summary>
		/// Applies a single transform element. To apply a sequence, pass each result in as the base
		/// colour of the next call, because an entry only sees the colour it is given.
		/// </summary>
		public static Color ApplyTransform(
			Color baseColour,
			IReadOnlyXElement transformation)
		{
			if (!ColourSourceMap.TryGetValue(transformation.Name, out var transform))
			{
				// An element name with no table entry is an error, not a pass-through. By
				// contrast, a missing or unparsable val leaves the colour unchanged.
				throw new NotImplementedException();
			}

			return transform(baseColour, transformation);
		}

		/// <summary>
		/// Builds an entry that replaces one channel outright. The parsed percentage is converted
		/// to a byte by AsByte, then action rebuilds the Color with that channel swapped in.
		/// </summary>
		static ColourTransform WithData(Func<Color, byte, Color> action) => (source, element) =>
		{
			if (!(element.Attribute(XNames.DMLUnprefixed.val)?.Value.TryParsePercentage(out var value) ?? false))
			{
				return source;
			}

			return action(source, value.AsByte());
		};

		static ColourTransform WithDataTransform(Func<Color, byte> getComponent, Func<Color, byte, Color> action) => (source, element) =>
		{
			// The current channel is read before parsing. If parsing then fails, the value goes
			// unused and the source is returned as is.
			var multiplier = getComponent(source);

			if (!(element.Attribute(XNames.DMLUnprefixed.val)?.Value.TryParsePercentage(out var alphaValue) ?? false))
			{
				return source;
			}

			// Channel times factor, clamped to a byte. A channel of 200 with a parsed factor of
			// 0.5 gives 100; a factor of 1.5 would give 300, which clamps to 255.
			var newValue = (multiplier * alphaValue).ClampToByte();

			return action(source, newValue);
		};

		static ColourTransform WithDataOffset(Func<Color, byte> getComponent, Func<Color, byte, Color> action) => (source, element) =>
		{
			var offset = getComponent(source);

			if (!(element.Attribute(XNames.DMLUnprefixed.val)?.Value.TryParsePercentage(out var alphaValue) ?? false))
			{
				return source;
			}

			// The percentage is scaled to the full 0..255 range before being added. A channel of
			// 100 with a parsed offset of 0.2 becomes 151, and a negative offset can push it down
			// to 0.
			var newValue = (offset + 255 * alphaValue).ClampToByte();

			return action(source, newValue);
		};
	}
}
