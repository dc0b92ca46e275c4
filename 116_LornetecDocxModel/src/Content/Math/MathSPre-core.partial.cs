/*
 * Exposes a pre-script math element's sub, sup and argument, plus its parent, ancestors, children
 * and descendants, through read-only interfaces. Explicit members cast or filter the inherited
 * mutable values. Because a reference cast returns the same object, read-only callers see the very
 * instances the mutable API holds, not copies.
 */
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
	internal class MathSPreCore : MathSPre, IReadOnlyMathSPre, IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyDocxContent, IReadOnlyRevisable
	{
		/// <summary>
		/// Same parameter order as MathNArrayCore: sub, sup, argument, properties, all forwarded to
		/// the base unchanged.
		/// </summary>
		public MathSPreCore(MathSub sub, MathSup sup, MathArgument argument, MathElementProperties properties) : base(sub, sup, argument, properties)
		{}

		public MathSPreCore(MathSPre other) : base(other)
		{}

		IReadOnlyMathSub IReadOnlyMathSPre.Sub
			=> (IReadOnlyMathSub)this.Sub;

		IReadOnlyMathSup IReadOnlyMathSPre.Sup
			=> (IReadOnlyMathSup)this.Sup;

		IReadOnlyMathArgument IReadOnlyMathSPre.Argument
			=> (IReadOnlyMathArgument)this.Argument;

		IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent
			=> (IReadOnlyDocxContentContainer)this.Parent;

		/// <summary>
		/// Cast is deferred, so a sibling lacking IReadOnlyDocxContent throws InvalidCastException
		/// only when enumeration reaches it, after earlier siblings have already been yielded.
		/// </summary>
		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
			=> this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
			=> this.Ancestors().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
			=> this.Ancestors().OfType<T>();

		T IReadOnlyDocxContentContainer.Element<T>()
			=> this.Elements().OfType<T>().First();

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements()
			=> this.Elements().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>()
			=> this.Elements().OfType<T>();

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants()
			=> this.Descendants().Cast<IReadOnlyDocxContent>();

		/// <summary>
		/// Descendants that are not a T are dropped by OfType instead of causing an exception.
		/// </summary>
		System.Collections.Generic.IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>()
			=> this.Descendants().OfType<T>();
	}
}
