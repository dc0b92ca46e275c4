/*
 * Read-only variant of Symbol, a leaf content item made from a character and a font name. The
 * constructors forward to the base class, and the explicit members expose the parent, following
 * siblings and ancestors through the read-only interface.
 */
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Xml;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content
{
    internal class SymbolCore : Symbol,
                                          IReadOnlySymbol
    {
        #region Internal constructors

        internal SymbolCore(char character, string font) : base(character, font)
        {
        }

        internal SymbolCore(Symbol other) : base(other)
        {
        }

        #endregion

        #region IReadOnlyDocxContent Public implementation

        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// OfType skips ancestors that are not T rather than throwing, so it yields an empty
        /// sequence when none match.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        #endregion
    }
}
