/*
 * Read-only variant of TextBoxContent, which holds block content inside a text box. It can be
 * created empty or filled with a block sequence. Its navigation members expose the parent,
 * children, descendants and ancestors through the read-only interfaces.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    internal class TextBoxContentCore : TextBoxContent,
                                        IReadOnlyTextBoxContent
    {
        #region Public constructors

        public TextBoxContentCore() { }

        public TextBoxContentCore(IEnumerable<IBlockContent> content)
        {
            // The base class is constructed without content, so the blocks are added afterwards
            // through Add.
            Add(content);
        }

        #endregion

        #region IReadOnlyDocxContent Public implementation

        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        #endregion

        #region IReadOnlyDocxContentContainer Public implementation

        /// <summary>
        /// First throws InvalidOperationException if no child is of type T.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() => Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        /// <summary>
        /// An item that does not implement IReadOnlyDocxContent throws InvalidCastException when
        /// enumeration reaches it.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() => Descendants().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();

        #endregion
    }
}
