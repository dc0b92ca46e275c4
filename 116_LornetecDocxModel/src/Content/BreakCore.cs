/*
 * Adapts a break to the read-only break interface and also marks it with
 * IReadOnlyRedlineHiddenAnnotation, which declares no member implemented here. Instances come
 * either from a type and clear value or from an existing Break through the base copy constructor,
 * and both paths then call CodePackedScope.ExecutingInHouse.
 */
namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Docx.Model.Content.Custom;
    using Lornetec.Utilities;


    internal class BreakCore
        : Break
        , IReadOnlyBreak
        , IReadOnlyRedlineHiddenAnnotation
    {
        internal BreakCore(BreakType? type, BreakClear? clear)
            : base(type, clear)
        {
            CodePackedScope.ExecutingInHouse();
        }


        internal BreakCore(Break other)
            : base(other)
        {
            CodePackedScope.ExecutingInHouse();
        }

        IReadOnlyDocxContentContainer? IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer?)this.Parent;


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => base.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();


        /// <summary>
        /// Cast is deferred, so an ancestor of the wrong type fails only during enumeration.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
            => base.Ancestors().Cast<IReadOnlyDocxContent>();


        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
            => base.Ancestors().OfType<T>();
    }
}
