/*
 * Exposes MathLimUpp, a base argument with a limit, as IReadOnlyMathLimUpp through explicit
 * interface members that forward to the inherited ones. Typed children and the parent are cast
 * directly, so each must implement its read-only interface. The sequence members wrap the
 * inherited queries lazily.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    internal class MathLimUppCore : MathLimUpp,
                                    IReadOnlyMathLimUpp
    {
        public MathLimUppCore(MathArgument argument, MathLim lim, MathElementProperties properties) :
            base(argument, lim, properties)
        {
        }

        public MathLimUppCore(MathLimUpp other) : base(other)
        {
        }

        /// <summary>
        /// Both Argument and Lim cast the stored objects: a null child stays null, and a child
        /// whose type lacks the read-only interface throws InvalidCastException.
        /// </summary>
        IReadOnlyMathArgument IReadOnlyMathLimUpp.Argument => (IReadOnlyMathArgument)Argument;
        IReadOnlyMathLim IReadOnlyMathLimUpp.Lim => (IReadOnlyMathLim)Lim;

        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        /// <summary>
        /// Throws InvalidOperationException when no child is of type T.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() =>
            Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() =>
            Descendants().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();
    }
}
