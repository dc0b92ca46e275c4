/*
 * Gives Pict content a read-only face and defines how it is written back to XML. ToXElement puts
 * the picture markup inside a styled run and yields that run once. The explicit interface members
 * turn the base tree navigation into read-only sequences, casting or filtering each item lazily as
 * the sequence is enumerated.
 */
using System.Collections.Generic;
using System.Linq;


using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    internal class PictCore : Pict,
                              IReadOnlyPict
    {
        #region Public constructors

        /// <summary>
        /// <paramref name="obj"/> MUST be a w:pict element.
        /// </summary>
        public PictCore(IReadOnlyXElement obj, PictType type, Dictionary<string, Packaging.ModelRelationship> relatedParts)
            : base(obj, type, relatedParts)
        {
        }

        public PictCore(Pict other) : base(other)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// This is an iterator, so nothing is built until the caller enumerates, and exactly one
        /// element is produced. The picture element from ToXElementCore is added as a child of the
        /// run from GetStyledRun. The run, not the bare picture, is then passed through Wrap with
        /// Revision.
        /// </summary>
        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            XElement element = ToXElementCore(part);
            XElement styledRun = GetStyledRun();
            styledRun.Add(element);

            yield return styledRun.Wrap(Revision);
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
        /// First throws InvalidOperationException when no child is of type T.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() => Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() => Descendants().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();
        
        #endregion

        public override DocxContentContainer CloneWithoutChildren() => new PictCore(this);
    }
}
