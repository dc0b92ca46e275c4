/*
 * Reads the `w15:person` entries from the main part's people part and treats each non-empty
 * `w15:author` as a user name. Scan reports every name. Clean gets a policy action for each
 * person, applies it to the element, and reports the entry with that action. The action may leave
 * the element alone, remove it, or rewrite the author and drop its presence info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Xml;
using static Lornetec.Sweeper.Engine.Reports.MetadataEntry;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx
{
    /// <summary>
    /// Extracts and anonymises revision author names from word/people.xml.
    /// </summary>
    internal sealed class People : IStep
    {
        public void Scan(DocxDocument doc, FileScanBuilder report)
        {
            foreach (var (_, author) in GetAuthors(doc))
            {
                report.Add(new UserName(author));
            }
        }

        public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
        {
            // The list is built first because `Remove` would otherwise change the `Elements`
            // sequence while it is being enumerated.
            foreach (var (person, author) in GetAuthors(doc).ToList())
            {
                var entry = new UserName(author);
                var action = policy.GetAction(report.Path, entry);

                switch (action)
                {
                    case CleaningAction.Preserve:
                        break;

                    case CleaningAction.Remove:
                        person.Remove();
                        break;

                    case CleaningAction.StringReplace replacement:
                        person.SetAttributeValue(XNames.W15.author, replacement.Value);
                        // Otherwise Word reveals the original name via the ID.
                        person.Elements(XNames.W15.presenceInfo).Remove();
                        break;

                    default:
                        throw new InvalidOperationException("Unexpected clean action: " + action.GetType().Name);
                }

                // Preserved names are reported too, so every person with an author appears in the
                // cleaning report.
                report.Add(entry, action);
            }
        }

        private static IEnumerable<(XElement person, string author)> GetAuthors(DocxDocument doc)
        {
            // When the people part or its root is missing, the sequence is empty and both passes
            // do nothing.
            return (doc.MainDocxPart.PeoplePart?.XRoot?.Elements(XNames.W15.person) ?? Array.Empty<XElement>())
                  .Select(person => (person, author: person.Attribute(XNames.W15.author)?.Value))
                  .Where(a => !string.IsNullOrEmpty(a.author!))
                  .Select(a => (a.person, a.author!));
        }
    }
}
