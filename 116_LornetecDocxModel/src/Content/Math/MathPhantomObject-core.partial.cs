/*
 * Gives a phantom math object a read-only face: its single argument and its place in the content
 * tree are returned through explicit interface members that cast the inherited mutable values. The
 * casts for Argument and Parent succeed only if the stored object implements the matching
 * read-only interface; otherwise InvalidCastException is thrown when the property is read.
 */
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
	internal class MathPhantomObjectCore : MathPhantomObject, IReadOnlyMathPhantomObject, IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyDocxContent, IReadOnlyRevisable
	{
		public MathPhantomObjectCore(MathArgument argument, MathElementProperties properties) : base(argument, properties)
		{}

		public MathPhantomObjectCore(MathPhantomObject other) : base(other)
		{}

		IReadOnlyMathArgument IReadOnlyMathPhantomObject.Argument
			=> (IReadOnlyMathArgument)this.Argument;

		IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent
			=> (IReadOnlyDocxContentContainer)this.Parent;

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
			=> this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
			=> this.Ancestors().Cast<IReadOnlyDocxContent>();

		/// <summary>
		/// OfType filters the ancestors lazily, so an ancestor chain with no T yields an empty
		/// sequence rather than throwing.
		/// </summary>
		System.Collections.Generic.IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
			=> this.Ancestors().OfType<T>();

		T IReadOnlyDocxContentContainer.Element<T>()
			=> this.Elements().OfType<T>().First();

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements()
			=> this.Elements().Cast<IReadOnlyDocxContent>();

		/// <summary>
		/// Unlike the non-generic Elements, which casts every child and throws on one lacking
		/// IReadOnlyDocxContent, this overload just drops children that are not a T.
		/// </summary>
		System.Collections.Generic.IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>()
			=> this.Elements().OfType<T>();

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants()
			=> this.Descendants().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>()
			=> this.Descendants().OfType<T>();
	}
}
