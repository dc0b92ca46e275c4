using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.Model.Content
{
    /// <inheritdoc cref="IReadOnlyMoveFromRangeStart" />
    internal class MoveFromRangeStartCore:
        MoveFromRangeStart,
        IReadOnlyMoveFromRangeStart
    {
        /// <summary>
        /// Constructor allowing the core object to handle its own logic.
        /// </summary>
        /// <param name="id">Explicit ID for the element.
        /// This may be explicitly set but is normally managed by the
        /// library.</param>
        /// <param name="author">Raw change information author value.
        /// The actual displayed name is resolved from settings.</param>
        /// <param name="date">Date on which the annotation was made.</param>
        /// <param name="name">User-assigned bookmark name.</param>
        public MoveFromRangeStartCore(
            MoveRangeId id,
            string author,
            string date,
            string name)
            : base(id, author, date, name) { }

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
