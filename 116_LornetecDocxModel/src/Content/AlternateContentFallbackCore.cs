/*
 * Exposes the mutable alternate-content fallback element through the read-only content interfaces
 * by forwarding to the base class's tree traversal. The constructor passes the optional content to
 * the base and then calls CodePackedScope.ExecutingInHouse. Results are adapted lazily, so each
 * enumeration reflects the tree as it is at that moment.
 */
namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Utilities;


    internal class AlternateContentFallbackCore
        : AlternateContentFallback
        , IReadOnlyAlternateContentFallback
    {
        internal AlternateContentFallbackCore(IEnumerable<IDocxContent>? content)
            : base(content)
        {
            CodePackedScope.ExecutingInHouse();
        }

        /// <summary>
        /// A null parent passes through the cast, but a non-null parent of the wrong type throws.
        /// </summary>
        IReadOnlyDocxContentContainer? IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer?)this.Parent;


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => base.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
            => base.Ancestors().Cast<IReadOnlyDocxContent>();


        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
            => base.Ancestors().OfType<T>();


        /// <summary>
        /// Returns the first direct child of type T and throws InvalidOperationException when none
        /// exists.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>()
            => base.Elements().OfType<T>().First();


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
