/*
 * Holds superscript content as a content container and exposes it through read-only interfaces,
 * casting the inherited navigation results. Because it implements IReadOnlyMathSup, the Sup casts
 * in MathSSupCore, MathSSubSupCore, MathSPreCore and MathNArrayCore succeed when they hold a
 * MathSupCore. It also implements IReadOnlyMathArgument.
 */
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
	internal class MathSupCore : MathSup, IReadOnlyMathSup, IReadOnlyMathArgument, IReadOnlyDocxContentContainer, IReadOnlyDocxContent
	{
		/// <summary>
		/// Takes a flat sequence of content rather than named parts, and hands it to the base
		/// constructor as is.
		/// </summary>
		public MathSupCore(System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IDocxContent> content) : base(content)
		{}

		public MathSupCore(MathSup other) : base(other)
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
