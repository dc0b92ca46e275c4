/*
 * Exposes MathLim, a container of arbitrary IDocxContent, through IReadOnlyMathLim. Each member is
 * an explicit forward to the inherited tree member, with the parent cast directly and the
 * sequences wrapped by Cast or OfType.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    internal class MathLimCore : MathLim,
                                 IReadOnlyMathLim
    {
        /// <summary>
        /// The content sequence is handed to the MathLim base unchanged; this class adds no checks
        /// of its own.
        /// </summary>
        public MathLimCore(IEnumerable<IDocxContent> content) : base(content)
        {
        }

        public MathLimCore(MathLim other) : base(other)
        {
        }

        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        /// <summary>
        /// Element&lt;T&gt; throws InvalidOperationException on a container with no child of type
        /// T; Elements&lt;T&gt; returns an empty sequence in that case instead.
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
