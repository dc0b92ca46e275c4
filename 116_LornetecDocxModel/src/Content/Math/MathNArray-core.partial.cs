/*
 * Exposes an n-ary math element's sub, sup and argument parts, and its place in the content tree,
 * through read-only interfaces by explicit members that cast the inherited mutable values. Single
 * values use a direct cast, which throws InvalidCastException at once if the stored object lacks
 * the read-only interface. Sequence members use Cast, which fails only when enumeration reaches
 * such an item, or OfType, which silently skips it.
 */
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
	internal class MathNArrayCore : MathNArray, IReadOnlyMathNArray, IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyDocxContent, IReadOnlyRevisable
	{
		/// <summary>
		/// The parts are passed to the base constructor in the same sub, sup, argument, properties
		/// order.
		/// </summary>
		public MathNArrayCore(MathSub sub, MathSup sup, MathArgument argument, MathElementProperties properties) : base(sub, sup, argument, properties)
		{}

		public MathNArrayCore(MathNArray other) : base(other)
		{}

		/// <summary>
		/// Works only when the stored Sub implements IReadOnlyMathSub, as MathSubCore does;
		/// otherwise reading this property throws InvalidCastException.
		/// </summary>
		IReadOnlyMathSub IReadOnlyMathNArray.Sub
			=> (IReadOnlyMathSub)this.Sub;

		IReadOnlyMathSup IReadOnlyMathNArray.Sup
			=> (IReadOnlyMathSup)this.Sup;

		IReadOnlyMathArgument IReadOnlyMathNArray.Argument
			=> (IReadOnlyMathArgument)this.Argument;

		IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent
			=> (IReadOnlyDocxContentContainer)this.Parent;

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
			=> this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
			=> this.Ancestors().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
			=> this.Ancestors().OfType<T>();

		/// <summary>
		/// Children that are not a T are skipped by OfType, and First throws
		/// InvalidOperationException when no direct child is a T, rather than returning null or
		/// default.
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
