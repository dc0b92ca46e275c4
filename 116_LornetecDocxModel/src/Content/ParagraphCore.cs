using System.Linq;
using System.Collections.Generic;

namespace Lornetec.Docx.Model.Content
{
    /// <inheritdoc cref="IReadOnlyParagraph" />
    internal class ParagraphCore:
        Paragraph,
        IReadOnlyParagraph
    {
        /// <summary>
        /// Constructor allowing the core object to handle its own logic.
        /// </summary>
        public ParagraphCore() : base() { }

        /// <summary>
        /// Copy constructor allowing the core object to handle its own logic.
        /// </summary>
        /// <param name="other">The paragraph object to copy from.</param>
        public ParagraphCore(Paragraph other) : base(other) { }

        /// <inheritdoc cref="Paragraph.ChildElements" />
        IEnumerable<IReadOnlyParagraphContent>
            IReadOnlyParagraph
            .Content
            => Elements().Cast<IReadOnlyParagraphContent>();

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
