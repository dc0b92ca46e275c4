/*
 * Gives math text a read-only face as run and paragraph content. It is not declared as a content
 * container, so only the parent, following-sibling and ancestor members are implemented here, each
 * casting or filtering the inherited result.
 */
using System.Linq;
using Lornetec.Docx.Model.Content.Custom;

namespace Lornetec.Docx.Model.Content.Math
{
	internal class MathTextCore : MathText, IReadOnlyMathText, IReadOnlyStyledMathRunContent, IReadOnlyStyledRunContent, IReadOnlyRunContent, IReadOnlyParagraphContent, IReadOnlyDocxContent, IReadOnlyRedlineHiddenAnnotation
	{
		/// <summary>
		/// The string is handed to the base constructor unchanged.
		/// </summary>
		public MathTextCore(string value) : base(value)
		{}

		public MathTextCore(MathText other) : base(other)
		{}

		/// <summary>
		/// Throws InvalidCastException if the parent does not implement
		/// IReadOnlyDocxContentContainer.
		/// </summary>
		IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent
			=> (IReadOnlyDocxContentContainer)this.Parent;

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
			=> this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
			=> this.Ancestors().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
			=> this.Ancestors().OfType<T>();
	}
}
