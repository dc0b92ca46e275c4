/*
 * Exposes a redline pilcrow, created empty or copied from another, through the read-only content
 * interface and IRevisable, wrapping the inherited parent and navigation members.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.Model.Content.Custom
{
    internal class RedlinePilcrowCore
        : RedlinePilcrow, IReadOnlyRedlinePilcrow, IRevisable
    {
        public RedlinePilcrowCore()
        {
        }

        public RedlinePilcrowCore(RedlinePilcrow other)
            : base(other)
        {
        }

        /// <summary>
        /// A non-null parent that is not a read-only container throws InvalidCastException here.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent
            => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// Cast throws during enumeration if an ancestor lacks the read-only interface.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
            => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
            => Ancestors().OfType<T>();
    }
}
