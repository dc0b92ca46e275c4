/*
 * Read-only variant of Text, the leaf that carries a string value. It can be built from a value,
 * copied from another Text, or copied with a replacement value. It exposes the parent, siblings
 * and ancestors through the read-only interface.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Model.Content.Custom;

namespace Lornetec.Docx.Model.Content
{
    internal class TextCore : Text,
                              IReadOnlyText
    {
        #region Public constructors

        public TextCore(string value) : base(value)
        {
        }

        public TextCore(Text other) : base(other)
        {
        }

        public TextCore(Text other, string value) : base(other, value)
        {
        }

        #endregion

        #region IReadOnlyDocxContent Public implementation

        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// OfType yields only ancestors of type T and returns an empty sequence when none match.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        #endregion
    }
}
