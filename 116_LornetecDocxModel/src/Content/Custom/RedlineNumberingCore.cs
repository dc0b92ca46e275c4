/*
 * Exposes a redline numbering item, built from a string or copied from another, through the
 * read-only content interface by wrapping the inherited parent and navigation members.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.Model.Content.Custom
{
    internal class RedlineNumberingCore
        : RedlineNumbering, IReadOnlyRedlineNumbering
    {
        public RedlineNumberingCore(string value)
            : base(value)
        {
        }

        public RedlineNumberingCore(RedlineNumbering other)
            : base(other)
        {
        }

        /// <summary>
        /// Throws InvalidCastException for a non-null parent that is not a read-only container.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent
            => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
            => Ancestors().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// OfType skips ancestors not of type T instead of throwing, unlike the Cast used by the
        /// untyped overload.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
            => Ancestors().OfType<T>();
    }
}
