/*
 * Exposes comment content through the read-only interfaces, each explicit member wrapping the
 * inherited navigation method of the same name.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.Model.Comments
{
    internal class CommentContentCore : CommentContent, IReadOnlyCommentContent
    {
        public CommentContentCore()
        {
        }

        public CommentContentCore(IEnumerable<DocxContent> content)
            : base(content)
        {
        }

        /// <summary>
        /// A non-null parent lacking the read-only container interface throws InvalidCastException;
        /// a null parent passes through as null.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent
            => (IReadOnlyDocxContentContainer)Parent;

        /// <summary>
        /// Cast throws during enumeration on an item lacking the read-only interface, while the
        /// generic overloads use OfType and skip mismatches instead.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
            => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
            => Ancestors().OfType<T>();

        /// <summary>
        /// First throws InvalidOperationException when no child is of type T.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>()
            => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements()
            => Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>()
            => Elements().OfType<T>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants()
            => Descendants().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>()
            => Descendants().OfType<T>();
    }
}
