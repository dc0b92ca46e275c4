/*
 * Walks a style's basedOn chain in the styles part, yielding the style itself first, then each
 * parent, and stopping when a style has no BasedOn or names an id absent from the part.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.Properties;

namespace Lornetec.Docx.Model.Extensions;

public static class StyleDefinitionExtensions
{
	public static IEnumerable<StyleDefinition> AncestorsAndSelf(
		this StyleDefinition styleDefinition,
		StylesPart stylesPart)
	{
		var current = styleDefinition;
		yield return current;
		while (true)
		{
			if (!current.TryGet<BasedOn>(out var basedOn))
				yield break;

			if (!stylesPart.StyleDefinitions.TryGetValue(basedOn.Value, out var parentStyle))
				yield break;

			current = parentStyle;
			yield return current;
		}
	}
}
