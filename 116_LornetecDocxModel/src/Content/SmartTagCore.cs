/*
 * Read-only variant of the SmartTag container. It is built from an element name, a URI and
 * paragraph content. The explicit interface members present its children, ancestors and parent
 * through the read-only interfaces.
 */
using Lornetec.Xml;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content
{
    internal class SmartTagCore : SmartTag,
                                  IReadOnlySmartTag
    {
        #region Public constructors

        public SmartTagCore(IEnumerable<IParagraphContent> content, string elementName, string uri)
            : base(elementName, uri)
        {
            // The base constructor receives only the name and URI, so the content is attached
            // here, after the base object exists.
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

        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() => Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        /// <summary>
        /// The cast is deferred, so a descendant that is not IReadOnlyDocxContent throws
        /// InvalidCastException only when enumeration reaches it. Descendants&lt;T&gt;() filters
        /// such items out instead.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants()
            => Descendants().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();

        #endregion
    }
}
