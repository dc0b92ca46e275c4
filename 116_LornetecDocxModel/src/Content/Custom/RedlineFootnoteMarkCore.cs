/*
 * Exposes a redline footnote mark, built from an id and a string or copied from another mark,
 * through the read-only content interface by wrapping the inherited parent and navigation members.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.Model.Content.Custom
{
    internal class RedlineFootnoteMarkCore
        : RedlineFootnoteMark, IReadOnlyRedlineFootnoteMark
    {
        public RedlineFootnoteMarkCore(FootnoteId id, string value)
            : base(id, value)
        {
        }

        public RedlineFootnoteMarkCore(RedlineFootnoteMark other)
            : base(other)
        {
        }

        /// <summary>
        /// Hard cast, so a non-null parent without the read-only container interface throws
        /// InvalidCastException.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent
            => (IReadOnlyDocxContentContainer)Parent;

        /// <summary>
        /// Cast throws while enumerating if a sibling lacks the read-only interface.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
            => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
            => Ancestors().OfType<T>();
    }
}
