/*
 * Presents an element holding a base argument with both a subscript and a superscript through
 * read-only interfaces. Each explicit property returns the object the mutable member currently
 * holds, cast to its read-only type. The mutable member is read on every access rather than
 * cached, so replacing a part through the mutable API shows up on the next read.
 */
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
	internal class MathSSubSupCore : MathSSubSup, IReadOnlyMathSSubSup, IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyDocxContent, IReadOnlyRevisable
	{
		/// <summary>
		/// Order is argument, sub, sup, properties, passed to the base as given.
		/// </summary>
		public MathSSubSupCore(MathArgument argument, MathSub sub, MathSup sup, MathElementProperties properties) : base(argument, sub, sup, properties)
		{}

		public MathSSubSupCore(MathSSubSup other) : base(other)
		{}

		IReadOnlyMathArgument IReadOnlyMathSSubSup.Argument
			=> (IReadOnlyMathArgument)this.Argument;

		IReadOnlyMathSub IReadOnlyMathSSubSup.Sub
			=> (IReadOnlyMathSub)this.Sub;

		/// <summary>
		/// Throws InvalidCastException if the stored Sup lacks IReadOnlyMathSup; a MathSupCore
		/// implements it.
		/// </summary>
		IReadOnlyMathSup IReadOnlyMathSSubSup.Sup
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
		/// Non-matching children are skipped, and First throws InvalidOperationException when none
		/// is a T.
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
