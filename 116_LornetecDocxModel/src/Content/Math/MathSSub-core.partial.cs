/*
 * Puts read-only interfaces over a subscript element made of a base argument and a subscript,
 * returning them and the element's tree neighbours by casting the inherited mutable members.
 * Single values are cast directly and throw InvalidCastException at once on a mismatch. Sequences
 * are wrapped lazily: Cast fails during enumeration, while OfType filters.
 */
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
	internal class MathSSubCore : MathSSub, IReadOnlyMathSSub, IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyDocxContent, IReadOnlyRevisable
	{
		/// <summary>
		/// Unlike the pre-script and n-ary constructors, the argument comes first here, then the
		/// subscript, then the properties.
		/// </summary>
		public MathSSubCore(MathArgument argument, MathSub sub, MathElementProperties properties) : base(argument, sub, properties)
		{}

		public MathSSubCore(MathSSub other) : base(other)
		{}

		IReadOnlyMathArgument IReadOnlyMathSSub.Argument
			=> (IReadOnlyMathArgument)this.Argument;

		/// <summary>
		/// Succeeds for a stored MathSubCore, which implements IReadOnlyMathSub.
		/// </summary>
		IReadOnlyMathSub IReadOnlyMathSSub.Sub
			=> (IReadOnlyMathSub)this.Sub;

		IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent
			=> (IReadOnlyDocxContentContainer)this.Parent;

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
			=> this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
			=> this.Ancestors().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
			=> this.Ancestors().OfType<T>();

		/// <summary>
		/// First throws InvalidOperationException when no direct child is a T.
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
