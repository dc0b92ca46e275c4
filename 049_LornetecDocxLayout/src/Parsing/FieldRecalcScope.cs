/*
 * Holds the state behind deciding which fields keep their cached result: a case-insensitive set of
 * field type names, one weak cache from an element to a set of elements, and one from an element
 * to a boxed verdict. Both caches are ConditionalWeakTable instances, so an entry lives only while
 * its key element is reachable, and a discarded document's entries need no explicit clearing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using DocumentFormat.OpenXml;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Which fields keep their cached result instead of being recalculated by the layout.
/// </summary>
internal static class FieldRecalcScope
{
    /// <summary>
    /// Eleven field type names, compared with OrdinalIgnoreCase, so a type written as "page" or
    /// "Page" matches the "PAGE" entry just as the uppercase form does.
    /// </summary>
    private static readonly HashSet<string> UpdatingFieldTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "PAGE", "NUMPAGES", "SECTIONPAGES",
        "SECTION", "DATE", "TIME", "SAVEDATE", "PRINTDATE", "SEQ",
        "PAGEREF", "REF"
    };

    /// <summary>
    /// Keyed weakly by element, so each key element carries its own set, and keeping the set never
    /// keeps its key alive.
    /// </summary>
    private static readonly ConditionalWeakTable<OpenXmlElement, HashSet<OpenXmlElement>> NotRecalculatedByRoot = new();

    private const int KeywordWindow = 256;

    /// <summary>
    /// The bool is wrapped in a StrongBox because ConditionalWeakTable accepts only reference-type
    /// values; the box also lets a stored verdict be changed in place.
    /// </summary>
    private static readonly ConditionalWeakTable<OpenXmlElement, StrongBox<bool>> InheritedVerdicts = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Inherit(OpenXmlElement source, OpenXmlElement clone)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsFieldStart(OpenXmlElement element)
        => true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string UnknownFieldCharType(OpenXmlElement element)
        => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string UnknownFieldCodeText(OpenXmlElement element)
        => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsTextBoxStory(OpenXmlElement element)
        => true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string WordAttribute(OpenXmlElement element, string localName)
        => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsUnknownSimpleField(OpenXmlElement element)
        => true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string UnknownSimpleFieldInstruction(OpenXmlElement element)
        => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsNotRecalculated(OpenXmlElement fieldStart)
        => true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static OpenXmlElement StoryRoot(OpenXmlElement element)
        => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static HashSet<OpenXmlElement> Scan(OpenXmlElement root)
        => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IEnumerable<OpenXmlElement> Walk(OpenXmlElement root)
        => null;

    /// <summary>
    /// Pairs a start element and an ordinal with a growable instruction builder and a mutable
    /// InResult flag.
    /// </summary>
    private sealed class OpenField
    {
        private readonly OpenXmlElement start;
        private readonly int ordinal;
        private readonly StringBuilder instruction;
        private bool inResult;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OpenField(OpenXmlElement start, int ordinal)
        {
        }

        public OpenXmlElement Start { [MethodImpl(MethodImplOptions.NoInlining)] get => null; }
        public int Ordinal { [MethodImpl(MethodImplOptions.NoInlining)] get => 0; }
        public StringBuilder Instruction { [MethodImpl(MethodImplOptions.NoInlining)] get => null; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Append(string text)
        {
        }

        public bool InResult { [MethodImpl(MethodImplOptions.NoInlining)] get => true; [MethodImpl(MethodImplOptions.NoInlining)] set { } }
    }
}
