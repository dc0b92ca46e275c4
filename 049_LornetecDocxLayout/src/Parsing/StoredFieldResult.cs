/*
 * Carries the stored result of a field as its text, the runs that hold it and whether a field is
 * nested inside. Empty is one shared instance with an empty string, an empty run array and the
 * flag false. Two static factories take either a separate field character or a simple field.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
namespace Lornetec.Docx.Layout.Parsing
{
    /// <summary>
    /// The stored text of a field result.
    /// </summary>
    internal sealed record StoredFieldResult(
        string Text,
        IReadOnlyList<Run> Runs,
        bool HasNestedField)
    {
        /// <summary>
        /// Nothing stored.
        /// </summary>
        public static StoredFieldResult Empty { get; } = new(string.Empty, Array.Empty<Run>(), false);

        public static StoredFieldResult FromSeparate(FieldChar separate)
        {
            return null;
        }

        public static StoredFieldResult FromSimpleField(SimpleField field)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool CarriesText(Run run)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static OpenXmlElement Next(OpenXmlElement element, bool descend)
        {
            return null;
        }
    }
}
