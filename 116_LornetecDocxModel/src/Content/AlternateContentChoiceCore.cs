/*
 * Lets the mutable alternate-content choice element also be read through the read-only content
 * interfaces, without copying its children. The constructor hands all five values to the base
 * class and then calls CodePackedScope.ExecutingInHouse. Each explicit interface member forwards
 * to the matching base traversal. Untyped sequences go through Cast, which is deferred and throws
 * InvalidCastException during enumeration if a node lacks the read-only interface. Generic ones go
 * through OfType, which skips nodes of other types.
 */
namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Utilities;


    internal class AlternateContentChoiceCore
        : AlternateContentChoice
        , IReadOnlyAlternateContentChoice
    {
        internal AlternateContentChoiceCore(
            IEnumerable<IDocxContent>? content,
            string requires,
            string? ignorable,
            string? mustUnderstand,
            string? processContent)
            : base(content, requires, ignorable, mustUnderstand, processContent)
        {
            CodePackedScope.ExecutingInHouse();
        }

        /// <summary>
        /// This is an explicit cast: a null parent stays null, and a parent lacking the read-only
        /// container interface throws.
        /// </summary>
        IReadOnlyDocxContentContainer? IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer?)this.Parent;


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => base.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
            => base.Ancestors().Cast<IReadOnlyDocxContent>();


        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
            => base.Ancestors().OfType<T>();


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
