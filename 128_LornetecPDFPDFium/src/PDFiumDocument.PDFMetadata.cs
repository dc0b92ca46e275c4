/*
 * Immutable record of a document's information fields, set once through a constructor whose
 * arguments all default to null, plus a check of the producer and creator text for Microsoft Word.
 */
using System;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        /// <summary>
        /// The metadata of a PDF file.
        /// </summary>
        public class PDFMetadata
        {
            public string Title { get; }
            public string Author { get; }
            public string Subject { get; }
            public string Keywords { get; }
            public string Creator { get; }
            public string Producer { get; }
            public DateTime? Created { get; }
            public DateTime? LastModified { get; }

            public PDFMetadata(
                string title = null,
                string author = null,
                string subject = null,
                string keywords = null,
                string creator = null,
                string producer = null,
                DateTime? created = default,
                DateTime? lastModified = default)
            {
                Title = title;
                Author = author;
                Subject = subject;
                Keywords = keywords;
                Creator = creator;
                Producer = producer;
                Created = created;
                LastModified = lastModified;
            }

            /// <summary>
            /// Producer is tested first, and Creator only if that fails; a match in either one is
            /// enough.
            /// </summary>
            public bool IsCreatedByMSWord() => MentionsMSWord(Producer) || MentionsMSWord(Creator);

            internal static bool MentionsMSWord(string input)
            {
                // Both words must appear, in any order or position, and string.Contains is ordinal
                // and case-sensitive: "Word by Microsoft" matches, but "microsoft word" and null
                // do not.
                return input != null && input.Contains("Microsoft") && input.Contains("Word");
            }
        }
    }
}
