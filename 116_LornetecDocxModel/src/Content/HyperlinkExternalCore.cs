using System.Linq;
using System.Collections.Generic;

namespace Lornetec.Docx.Model.Content
{
    /// <inheritdoc cref="IReadOnlyHyperlinkExternal" />
    internal class HyperlinkExternalCore:
        HyperlinkExternal,
        IReadOnlyHyperlinkExternal
    {
        /// <summary>
        /// Constructor allowing the core object to handle its own logic.
        /// </summary>
        /// <param name="relationship">Relationship used to link to the
        /// target.</param>
        /// <param name="targetFrame">Name of the target frame for opening the
        /// target.</param>
        /// <param name="toolTip">Screen tip text.</param>
        /// <param name="history">Specifies whether hyperlink has been visited.</param>
        /// <param name="content">Contents of the element.</param>
        public HyperlinkExternalCore(
            Packaging.ModelRelationship relationship,
            string targetFrame,
            string toolTip,
            bool? history,
            IEnumerable<IParagraphContent> content)
            : base(relationship, targetFrame, toolTip, history, content) { }

        /// <summary>
        /// Copy constructor allowing the core object to handle its own logic.
        /// </summary>
        /// <param name="other">The value to copy from.</param>
        public HyperlinkExternalCore(
            HyperlinkExternal other)
            : base(other) { }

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
