/*
 * Adapts a footnote to IReadOnlyFootnote. Its single constructor passes the block content,
 * footnote id and notes type to Footnote, and the explicit interface members re-expose the
 * inherited navigation as read-only types. The Cast-based members throw on a node that does not
 * implement the target interface, while the generic members filter by type.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Notes;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    internal class FootnoteCore : Footnote, IReadOnlyFootnote
    {
        /// <summary>
        /// The block content, id and notes type are handed to the base constructor unchanged.
        /// </summary>
        public FootnoteCore(IEnumerable<IBlockContent> content, FootnoteId id, NotesType type) : base(content, id, type)
        {
        }

        /// <summary>
        /// Contents is built from Elements(), so it lists the direct children exactly as the base
        /// tree holds them.
        /// </summary>
        IEnumerable<IReadOnlyBlockContent> IReadOnlyFootnote.Contents => Elements().Cast<IReadOnlyBlockContent>();

        #region IReadOnlyDocxContentContainer
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        /// <summary>
        /// Throws InvalidOperationException if no direct child is of type T, whereas
        /// Elements&lt;T&gt; would simply return an empty sequence.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() => Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() => Descendants().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// OfType walks every descendant and yields only those of type T.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();
        #endregion
    }
}
