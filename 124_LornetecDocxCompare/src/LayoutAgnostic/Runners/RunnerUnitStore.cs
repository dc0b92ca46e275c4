using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Compare.LayoutAgnostic.Runners
{
    /// <summary>
    /// The runner parts' extracted units, owned by one side of a comparison,
    /// with each part's linearized text cached until its units change.
    /// </summary>
    internal sealed class RunnerUnitStore
    {
        public RunnerUnitStore(DocxDocument document, Func<ParagraphExtractor> extractor)
        {
            _document = document;
            _extractor = extractor;
        }

        /// <summary>Extracts, and caches, every runner part of these sections.</summary>
        /// <param name="sections">The body's sections (from <c>RunnerSectionModel.Sections</c>).</param>
        public void Precompute(IReadOnlyList<Section> sections)
        {
            // Formats are resolved over all sections before extraction, since a shared part takes
            // the last section's numbering.
            Dictionary<string, Format.Numbering.Ordinals.OrdinalFormat?> formats = RunnerSectionModel.PartPageNumberFormats(sections);
            foreach (string id in RunnerSectionModel.PartKinds(sections).Keys)
            {
                // Ids whose part cannot be resolved are skipped and stay absent, so Contains
                // reports false for them.
                if (_document.MainDocxPart.TryGetPartById(id, out DocxPart part))
                {
                    // A part with no XML root is recorded as empty, so Contains is true but Units
                    // and Text are empty.
                    _units[id] = part.XRoot is null
                        ? []
                        : _extractor().ExtractContainer(_document, part, formats.GetValueOrDefault(id));
                }
            }
        }

        /// <summary>The part's units; empty for one without extracted units.</summary>
        public IReadOnlyList<ParagraphUnit> Units(string id)
        {
            return _units.GetValueOrDefault(id, []);
        }

        /// <summary>Whether the store has extracted the part.</summary>
        public bool Contains(string id)
        {
            return _units.ContainsKey(id);
        }

        /// <summary>Records a part's units (and so invalidates its cached text).</summary>
        public void Set(string id, IReadOnlyList<ParagraphUnit> units)
        {
            _units[id] = units;
            _texts.Remove(id);
        }

        /// <summary>The part's linearized text, cached until its next <see cref="Set"/>.</summary>
        public string Text(string id)
        {
            if (!_texts.TryGetValue(id, out string? text))
            {
                // Units are joined with newlines; two units "a" and "b" give "a\nb", and a part
                // with no units gives an empty string that is still cached.
                _texts[id] = text = Units(id).Select(unit => unit.Text).StringJoin("\n");
            }

            return text;
        }

        /// <summary>Forgets a part and deletes its part record.</summary>
        public void DropPart(string id)
        {
            _units.Remove(id);
            _texts.Remove(id);
            // Removes the relationship from the main part as well, so any sectPr still referencing
            // the id must be stripped by the caller.
            _document.MainDocxPart.DeletePart(id);
        }

        private readonly DocxDocument _document;

        private readonly Func<ParagraphExtractor> _extractor;

        private readonly Dictionary<string, IReadOnlyList<ParagraphUnit>> _units = new Dictionary<string, IReadOnlyList<ParagraphUnit>>();

        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();
    }
}
