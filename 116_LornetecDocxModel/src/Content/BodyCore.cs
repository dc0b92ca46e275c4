/*
 * Makes the mutable body element readable through the read-only body and container interfaces by
 * forwarding each member to the base class's traversal methods. Both constructors call
 * CodePackedScope.ExecutingInHouse first. The second constructor then adds the given blocks
 * through the base Add method.
 */
namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Utilities;


    internal class BodyCore
        : Body
        , IReadOnlyBody
    {
        public BodyCore()
        {
            CodePackedScope.ExecutingInHouse();
        }


        public BodyCore(IEnumerable<IBlockContent> content)
        {
            CodePackedScope.ExecutingInHouse();

            this.Add(content);
        }

        IReadOnlyDocxContentContainer? IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer?)this.Parent;


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => base.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
            => base.Ancestors().Cast<IReadOnlyDocxContent>();


        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
            => base.Ancestors().OfType<T>();


        T IReadOnlyDocxContentContainer.Element<T>()
            => base.Elements().OfType<T>().First();


        /// <summary>
        /// Cast is deferred, so a child that does not implement the read-only content interface
        /// throws only when the sequence is enumerated, not when this member is called.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements()
            => base.Elements().Cast<IReadOnlyDocxContent>();


        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>()
            => base.Elements().OfType<T>();


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants()
            => base.Descendants().Cast<IReadOnlyDocxContent>();


        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>()
            => base.Descendants().OfType<T>();
    }
}
