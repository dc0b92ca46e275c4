/*
 * Gives MathFunc a read-only face, IReadOnlyMathFunc, whose members are implemented explicitly and
 * so are reachable only through the interface. Function name, argument and parent are cast
 * directly to their read-only types. Tree navigation forwards to the inherited Ancestors,
 * Elements, Descendants and ElementsAfterSelf queries.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    internal class MathFuncCore : MathFunc,
                                  IReadOnlyMathFunc
    {
        public MathFuncCore(MathFuncName name, MathArgument argument, MathElementProperties properties) :
            base(name, argument, properties)
        {
        }

        /// <summary>
        /// Copy constructor; what is copied is decided by the MathFunc base constructor.
        /// </summary>
        public MathFuncCore(MathFunc other) : base(other)
        {
        }

        IReadOnlyMathFuncName IReadOnlyMathFunc.FuncName => (IReadOnlyMathFuncName)FuncName;
        IReadOnlyMathArgument IReadOnlyMathFunc.Argument => (IReadOnlyMathArgument)Argument;

        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        /// <summary>
        /// Returns the first child of type T in child order, and throws if no child matches.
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
