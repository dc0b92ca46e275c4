/*
 * Attaches source identity to Open XML elements without changing them. One table maps an element
 * to a Position of part, paragraph id and offset, and another marks root elements as already
 * walked. Both are ConditionalWeakTable instances keyed on the element object, so an entry lives
 * only as long as its element does and nothing has to remove it when a document is dropped. Keys
 * compare by reference, so a cloned element does not share its source's entry. The Position record
 * holds the part, paragraph id and offset as plain values.
 */
using System.Runtime.CompilerServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
namespace Lornetec.Docx.Layout.Parsing
{
    /// <summary>
    /// Host-internal identity of the element that produced a piece of
    /// rendered text.
    /// </summary>
    internal static class SourceText
    {
        const string MarkupCompatibility = "http://schemas.openxmlformats.org/markup-compatibility/2006";

        /// <summary>
        /// element → (part, paraId, offset).
        /// </summary>
        static readonly ConditionalWeakTable<OpenXmlElement, Position> Positions = new();
        /// <summary>
        /// Roots already walked.
        /// </summary>
        static readonly ConditionalWeakTable<OpenXmlElement, object> NumberedRoots = new();

        /// <summary>
        /// Every method here is marked NoInlining, so the JIT keeps each one as a separate call
        /// with its own stack frame instead of folding it into its callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Number(OpenXmlElement root, string part)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Position? PositionOf(OpenXmlElement element)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CarryClone(OpenXmlElement source, OpenXmlElement clone)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Rehome(OpenXmlElement original, OpenXmlElement copy)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool SameText(OpenXmlElement a, OpenXmlElement b)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Forget(OpenXmlElement root)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int LengthOf(OpenXmlElement element)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static System.Collections.Generic.IEnumerable<Paragraph> StoryParagraphs(OpenXmlElement root)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static System.Collections.Generic.IEnumerable<OpenXmlElement> Own(OpenXmlElement root)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool IsFallback(OpenXmlElement element)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool IsText(OpenXmlElement element)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool IsUnknown(OpenXmlElement element, string localName)
        {
            return true;
        }

        /// <summary>
        /// A paragraph position: part URI, paragraph id and offset.
        /// </summary>
        internal sealed record Position(string Part, string ParaId, int Offset);
    }
}
