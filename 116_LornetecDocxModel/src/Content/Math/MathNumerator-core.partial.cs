/*
 * Exposes a numerator's content list through read-only views, each navigation member re-exposing
 * the inherited mutable result. The class implements IReadOnlyMathArgument as well as
 * IReadOnlyMathNumerator, so it can be returned wherever a read-only argument is expected. Direct
 * casts throw InvalidCastException immediately on a mismatching object, while Cast defers that
 * failure until enumeration.
 */
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
	internal class MathNumeratorCore : MathNumerator, IReadOnlyMathNumerator, IReadOnlyMathArgument, IReadOnlyDocxContentContainer, IReadOnlyDocxContent
	{
		/// <summary>
		/// The content sequence is handed unchanged to the base constructor.
		/// </summary>
		public MathNumeratorCore(System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IDocxContent> content) : base(content)
		{}

		public MathNumeratorCore(MathNumerator other) : base(other)
		{}

		IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent
			=> (IReadOnlyDocxContentContainer)this.Parent;

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
			=> this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
			=> this.Ancestors().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
			=> this.Ancestors().OfType<T>();

		/// <summary>
		/// Returns the first direct child that is a T; when there is none, First throws
		/// InvalidOperationException rather than returning null.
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
