using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.Model.Content
{
    /// <inheritdoc cref="IReadOnlyMoveFromRangeEnd" />
    internal class MoveFromRangeEndCore:
        MoveFromRangeEnd,
        IReadOnlyMoveFromRangeEnd
    {
        /// <summary>
        /// Constructor allowing the core object to handle its own logic.
        /// </summary>
        /// <param name="id">Explicit ID for the element.
        /// This may be explicitly set but is normally managed by the
        /// library.</param>
        public MoveFromRangeEndCore(
            MoveRangeId id)
            : base(id) { }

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
    }
}
