/*
 * Loads one footnotes part into a parsed root element and a lookup of its footnotes keyed by id.
 * Add and remove change both together. Flush serializes only the root back to the part, so edits
 * stay in memory until Flush runs. Lookups and enumeration use the dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Opc;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Notes
{
    public sealed class FootnotesPart : IEnumerable<Footnote>
    {
        private readonly OpcPart opcPart;
        private readonly IModelPartContext modelPartContext;
        private readonly Footnotes            footnotesPartRoot;
        private readonly Dictionary<FootnoteId, Footnote> footnotesPartContent;

        internal FootnotesPart(OpcPart part)
        {
            this.opcPart = part;
            this.modelPartContext = ModelPartContext.FromOpc(part);
            var parsed = ContentPartParser.Parse(modelPartContext);
            // A null parse result gives an empty root. Any other result that is not a Footnotes
            // element throws on the cast.
            this.footnotesPartRoot = parsed == null ? new Footnotes() : (Footnotes) parsed;
            this.footnotesPartContent = footnotesPartRoot.Elements<Footnote>().ToDictionaryIgnoringDoubles(footnote => footnote.Id);
        }

        /// <summary>
        /// One past the highest numeric id: for keys 0, 1 and 5 this gives 6.
        /// </summary>
        public FootnoteId GetAvailableFootnoteId() 
            => FootnoteId.From(footnotesPartContent.Keys.Max(footnote => footnote.Id) + 1);

        public Footnote GetFootnote(FootnoteId id) => footnotesPartContent[id];

        public bool TryGetFootnote(FootnoteId id, [NotNullWhen(true)] out Footnote? footnote) => footnotesPartContent.TryGetValue(id, out footnote);

        public void AddFootnote(Footnote footnote)
        {
            // A duplicate id makes Dictionary.Add throw here, before the root is touched.
            footnotesPartContent.Add(footnote.Id, footnote);

            this.footnotesPartRoot.Add(footnote);
        }

        public void RemoveFootnote(FootnoteId id)
        {
            // An unknown id throws from the indexer before anything is removed.
            var footnote = footnotesPartContent[id];
            footnote.Remove();

            footnotesPartContent.Remove(id);
        }

        internal void Flush()
        {
            ModelPackage.ReplaceXml(opcPart, ContentPartParser.Serialize(footnotesPartRoot, modelPartContext));
        }

        public IEnumerator<Footnote> GetEnumerator() => footnotesPartContent.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
