using System.Linq;
using System.Collections.Generic;

namespace Lornetec.Docx.Model.Content
{
    /// <inheritdoc cref="IReadOnlyOMath" />
    internal class OMathCore:
        OMath,
        IReadOnlyOMath
    {
        /// <summary>
        /// Constructor allowing the core object to handle its own logic.
        /// </summary>
        /// <param name="content">OMath content.</param>
        public OMathCore(
            IEnumerable<IDocxContent> content) :
            base(content) { }

        /// <summary>
        /// Copy constructor emulating the same constructors on the Document
        /// Format DLL classes.
        /// </summary>
        /// <param name="other">The OMath object to copy</param>
        public OMathCore(OMath other) :
            base(other) { }

        /// <inheritdoc />
        IReadOnlyDocxContentContainer
            IReadOnlyDocxContent
            .Parent
            => (IReadOnlyDocxContentContainer)Parent;

        /// <inheritdoc />
        IEnumerable<IReadOnlyDocxContent>
            IReadOnlyDocxContent
            .ElementsAfterSelf()
            => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        /// <inheritdoc />
        IEnumerable<IReadOnlyDocxContent>
            IReadOnlyDocxContent
            .Ancestors()
            => Ancestors().Cast<IReadOnlyDocxContent>();

        /// <inheritdoc />
        IEnumerable<T>
            IReadOnlyDocxContent
            .Ancestors<T>()
            => Ancestors().OfType<T>();

        /// <inheritdoc />
        T
            IReadOnlyDocxContentContainer
            .Element<T>()
            => Elements().OfType<T>().First();

        /// <inheritdoc />
        IEnumerable<IReadOnlyDocxContent>
            IReadOnlyDocxContentContainer
            .Elements()
            => Elements().Cast<IReadOnlyDocxContent>();

        /// <inheritdoc />
        IEnumerable<T>
            IReadOnlyDocxContentContainer
            .Elements<T>()
            => Elements().OfType<T>();

        /// <inheritdoc />
        IEnumerable<IReadOnlyDocxContent>
            IReadOnlyDocxContentContainer
            .Descendants()
            => Descendants().Cast<IReadOnlyDocxContent>();

        /// <inheritdoc />
        IEnumerable<T>
            IReadOnlyDocxContentContainer
            .Descendants<T>()
            => Descendants().OfType<T>();
    }
}
