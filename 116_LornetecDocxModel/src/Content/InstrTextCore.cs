using System.Linq;
using System.Collections.Generic;

namespace Lornetec.Docx.Model.Content
{
    /// <inheritdoc cref="IReadOnlyInstrText" />
    internal class InstrTextCore:
        InstrText,
        IReadOnlyInstrText
    {
        /// <summary>
        /// Constructor allowing the core object to handle its own logic,
        /// </summary>
        /// <param name="value">New value.</param>
        public InstrTextCore(
            string value) :
            base(value) { }

        /// <summary>
        /// Copy constructor allowing the core object to handle its own logic.
        /// </summary>
        /// <param name="other">The value to copy from.</param>
        public InstrTextCore(
            InstrText other) :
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
    }
}
