/*
 * Wraps MathFuncName, a content container built from arbitrary IDocxContent items, as
 * IReadOnlyMathFuncName. It has no typed child properties. Only parent and tree navigation are
 * exposed, each forwarded to the inherited member and converted to read-only interfaces.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    internal class MathFuncNameCore : MathFuncName,
                                      IReadOnlyMathFuncName
    {
        public MathFuncNameCore(IEnumerable<IDocxContent> content) : base(content)
        {
        }

        public MathFuncNameCore(MathFuncName other) : base(other)
        {
        }

        /// <summary>
        /// A parent that does not implement IReadOnlyDocxContentContainer throws here, while a null
        /// parent yields null.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        /// <summary>
        /// Cast throws during enumeration if any child lacks IReadOnlyDocxContent, unlike the
        /// Elements&lt;T&gt; overload below, which drops such children.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() =>
            Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() =>
            Descendants().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();
    }
}
