/*
 * Read-only variant of the ReadingDir container, which holds paragraph content under an element
 * name and a direction string. The constructors forward to the base class, and both clone methods
 * return this type. The explicit interface members expose the children, ancestors and parent as
 * read-only views.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    internal class ReadingDirCore : ReadingDir,
                                    IReadOnlyReadingDir
    {
        #region Public constructors

        public ReadingDirCore(XName name, string direction, IEnumerable<IParagraphContent> content)
            : base(name, direction, content)
        {
        }

        public ReadingDirCore(ReadingDir other) : base(other)
        {
        }

        #endregion

        /// <summary>
        /// Both clones stay ReadingDirCore, so they keep the read-only interface.
        /// </summary>
        public override DocxContent Clone() => new ReadingDirCore(this);

        /// <summary>
        /// Keeps Name and Direction but passes an empty content array. A reading-direction wrapper
        /// holding three runs therefore clones to one with the same name and direction and no
        /// children.
        /// </summary>
        public override DocxContentContainer CloneWithoutChildren() => new ReadingDirCore(Name, Direction, new IParagraphContent[0]);

        #region IReadOnlyDocxContent Public implementation

        /// <summary>
        /// A parent that does not implement IReadOnlyDocxContentContainer throws
        /// InvalidCastException when this is read.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        #endregion

        #region IReadOnlyDocxContentContainer Public implementation

        /// <summary>
        /// Throws InvalidOperationException when no child is of type T.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() => Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() => Descendants().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();

        #endregion
    }
}
