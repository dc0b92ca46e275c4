/*
 * Exposes a superscript element's base argument and superscript, and its place in the content
 * tree, through read-only interfaces by casting inherited mutable members. The generic navigation
 * overloads filter with OfType and never throw on a mismatching item. The non-generic ones use
 * Cast and throw InvalidCastException during enumeration instead.
 */
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
	internal class MathSSupCore : MathSSup, IReadOnlyMathSSup, IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyDocxContent, IReadOnlyRevisable
	{
		/// <summary>
		/// The MathSup value arrives in the parameter named sub and is passed to the base as its
		/// second argument, between argument and properties.
		/// </summary>
		public MathSSupCore(MathArgument argument, MathSup sub, MathElementProperties properties) : base(argument, sub, properties)
		{}

		public MathSSupCore(MathSSup other) : base(other)
		{}

		IReadOnlyMathArgument IReadOnlyMathSSup.Argument
			=> (IReadOnlyMathArgument)this.Argument;

		IReadOnlyMathSup IReadOnlyMathSSup.Sup
			=> (IReadOnlyMathSup)this.Sup;

		IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent
			=> (IReadOnlyDocxContentContainer)this.Parent;

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
			=> this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
			=> this.Ancestors().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
			=> this.Ancestors().OfType<T>();

		/// <summary>
		/// First throws InvalidOperationException if no direct child is a T, rather than returning
		/// null.
		/// </summary>
		T IReadOnlyDocxContentContainer.Element<T>()
			=> this.Elements().OfType<T>().First();

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements()
			=> this.Elements().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>()
			=> this.Elements().OfType<T>();

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants()
			=> this.Descendants().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>()
			=> this.Descendants().OfType<T>();
	}
}
