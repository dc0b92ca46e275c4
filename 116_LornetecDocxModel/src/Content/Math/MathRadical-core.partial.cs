/*
 * Presents a radical's degree and argument, and its tree links, through read-only interfaces by
 * casting the inherited mutable members in explicit interface implementations. The class has no
 * fields of its own: every member reads the base state again on each call. Sequence members are
 * lazy LINQ queries whose casts or filters run only when enumerated.
 */
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
	internal class MathRadicalCore : MathRadical, IReadOnlyMathRadical, IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyDocxContent, IReadOnlyRevisable
	{
		/// <summary>
		/// The degree comes first and is passed to the base ahead of argument and properties.
		/// </summary>
		public MathRadicalCore(MathDegree deg, MathArgument argument, MathElementProperties properties) : base(deg, argument, properties)
		{}

		public MathRadicalCore(MathRadical other) : base(other)
		{}

		IReadOnlyMathArgument IReadOnlyMathRadical.Argument
			=> (IReadOnlyMathArgument)this.Argument;

		/// <summary>
		/// Throws InvalidCastException when read if the stored Degree does not implement
		/// IReadOnlyMathDegree.
		/// </summary>
		IReadOnlyMathDegree IReadOnlyMathRadical.Degree
			=> (IReadOnlyMathDegree)this.Degree;

		IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent
			=> (IReadOnlyDocxContentContainer)this.Parent;

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
			=> this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<Lornetec.Docx.Model.Content.IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
			=> this.Ancestors().Cast<IReadOnlyDocxContent>();

		System.Collections.Generic.IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
			=> this.Ancestors().OfType<T>();

		/// <summary>
		/// First throws InvalidOperationException if no direct child is a T; non-matching children
		/// are skipped.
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
