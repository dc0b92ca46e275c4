/*
 * Helpers for XML output: placing elements inside a revision's element, and turning an element
 * into WordprocessingML text with the w namespace declared.
 */
using System.Runtime.CompilerServices;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Extensions;

internal static class XElementExtensions
{
	public static XElement Wrap(this XElement element, Revision? revision)
	{
		if (revision is null)
			return element;

		var container = revision.ToXElement();
		container.Add(element);
		return container;
	}

	public static IEnumerable<XElement> Wrap(
		this IEnumerable<XElement> elements,
		Revision? revision)
	{
		if (revision is null)
		{
			// With no revision each element is yielded as a clone, while the single-element
			// overload returns the same instance.
			foreach (var element in elements)
				yield return element.Clone();

			yield break;
		}

		var container = revision.ToXElement();
		container.Add(elements.ToArray());

		yield return container;
	}

	public static string ToFormattedWml(this IReadOnlyXElement element)
	{
		// The clone receives the declaration, so the source element is left unchanged.
		var clone = element.Clone();
		var wmlNamespaceDeclaration = XNames.W.GetDeclaration();
		// Skipped when a prefix is already bound to the namespace.
		if (clone.GetPrefixOfNamespace(wmlNamespaceDeclaration.Value) is null)
			clone.Add(XNames.W.GetDeclaration());

		return clone.ToFormattedXml();
	}
}
