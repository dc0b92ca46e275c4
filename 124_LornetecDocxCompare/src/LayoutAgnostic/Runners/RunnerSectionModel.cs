using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Numbering.Ordinals;
using Lornetec.Docx.Format.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Runners;

namespace Lornetec.Docx.Compare.LayoutAgnostic.Runners
{
    /// <summary>The body's section structure and per-part reference mappings, read once.</summary>
    internal static class RunnerSectionModel
    {
        // The MISSING w:type denotes the default: the enum's <c>Default</c>
        // constant (the compare-wide "type omitted" spelling), not a literal.
        public static readonly string DefaultType = (string)RunnerType.Default;

        /// <summary>
        /// Cast from the same enum as DefaultType, so an explicit w:type="first" compares equal to
        /// this string in ExplicitReference and StripReference.
        /// </summary>
        public static readonly string FirstType = (string)RunnerType.First;

        /// <summary>
        /// The two reference kinds a document's runners and a section's page
        /// numbers can hang off.
        /// </summary>
        public static readonly XName[] RunnerKinds = [XNames.W.headerReference, XNames.W.footerReference];

        /// <summary>The body's sectPr-terminated sections, in document order.</summary>
        public static IReadOnlyList<Section> Sections(DocxDocument document)
        {
            // A part without a body yields no sections at all, not one empty section; callers
            // indexing sections[0] must handle an empty list.
            XElement? body = document.MainDocxPart.XRoot.Element(XNames.W.body);
            List<Section> sections = new List<Section>();
            if (body is null)
            {
                return sections;
            }

            List<XElement> current = new List<XElement>();
            // Descendants, not Elements, so paragraphs nested in tables and other containers are
            // assigned to the section whose sectPr follows them in document order.
            foreach (XElement block in body.Descendants(XNames.W.p))
            {
                // The paragraph carrying the sectPr is added before the check, so it ends its own
                // section rather than opening the next.
                current.Add(block);
                XElement? sectPr = block.Element(XNames.W.pPr)?.Element(XNames.W.sectPr);
                if (sectPr is not null)
                {
                    sections.Add(new Section(sectPr, current));
                    current = new List<XElement>();
                }
            }

            // Always appended, even when empty, so a body with N paragraph-level sectPr elements
            // gives N+1 sections and the last holds the body-level sectPr, which may be null.
            sections.Add(new Section(body.Element(XNames.W.sectPr), current));
            return sections;
        }

        /// <summary>
        /// Which kind, header or footer, each runner part serves, from the
        /// <c>headerReference</c>/<c>footerReference</c> that points at it.
        /// </summary>
        public static Dictionary<string, XName> PartKinds(IReadOnlyList<Section> sections)
        {
            // A part referenced both as header and footer keeps whichever kind was seen last;
            // later sections and footerReference win over earlier ones.
            Dictionary<string, XName> map = new Dictionary<string, XName>();
            foreach (var (sectPr, _) in sections)
            {
                if (sectPr is null)
                {
                    continue;
                }

                foreach (XName kind in RunnerKinds)
                {
                    foreach (XElement reference in sectPr.Elements(kind))
                    {
                        // A reference without r:id is skipped rather than mapped, so such a
                        // reference never reaches part lookup.
                        string? id = reference.Attribute(XNames.R.id)?.Value;
                        if (id is not null)
                        {
                            map[id] = kind;
                        }
                    }
                }
            }

            return map;
        }

        /// <summary>
        /// The page-number format in force over each runner <b>part</b>: the format
        /// of the last <c>sectPr</c> reached along any chain from a part, so a part
        /// shared across sections takes the page numbering of the last one.
        /// </summary>
        public static Dictionary<string, OrdinalFormat?> PartPageNumberFormats(IReadOnlyList<Section> sections)
        {
            // Sections run in order and each write overwrites, so a part shared by sections 0 and
            // 2 ends with section 2's format.
            Dictionary<string, OrdinalFormat?> formats = new Dictionary<string, OrdinalFormat?>();
            for (int index = 0; index < sections.Count; index++)
            {
                XElement? sectPr = sections[index].SectPr;
                if (sectPr is null)
                {
                    continue;
                }

                // Computed once per section and applied to every kind and type it shows, including
                // parts inherited from earlier sections.
                OrdinalFormat? format = SectionContextMap.PageNumberFormat(sectPr);
                foreach (XName kind in RunnerKinds)
                {
                    // Types come from all sections, not just this one, so a type declared only
                    // earlier still resolves here through inheritance.
                    foreach (string type in TypesPresent(sections, kind))
                    {
                        // The header or footer a page of this section actually shows:
                        // an earlier section's own when this one carries none.
                        string? id = EffectiveReference(sections, index, kind, type);
                        if (id is not null)
                        {
                            formats[id] = format;
                        }
                    }
                }
            }

            return formats;
        }

        /// <summary>The last section that carries a <c>sectPr</c>: the body's closing one.</summary>
        public static int LastSectionWithSectPr(IReadOnlyList<Section> sections)
        {
            // Scans back because the final section's SectPr may be null; returns -1 when no
            // section carries one, which callers must guard.
            for (int index = sections.Count - 1; index >= 0; index--)
            {
                if (sections[index].SectPr is not null)
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// The part id a section declares explicitly for a runner kind,
        /// <c>null</c> when it declares none. The MISSING <c>w:type</c> attribute
        /// denotes the default reference and is normalized to <see cref="DefaultType"/>.
        /// </summary>
        public static string? ExplicitReference(XElement sectPr, XName kind, string type)
        {
            // Only the first matching declaration counts when a sectPr repeats a kind and type.
            XElement? reference = sectPr.Elements(kind)
                .FirstOrDefault(e => (e.Attribute(XNames.W.type)?.Value ?? DefaultType) == type);
            return reference?.Attribute(XNames.R.id)?.Value;
        }

        /// <summary>
        /// The runner part of one kind and type a page of a section actually
        /// displays: the section's own declaration, else the previous one's
        /// (Word "links to previous").
        /// </summary>
        public static string? EffectiveReference(IReadOnlyList<Section> sections, int index, XName kind, string type)
        {
            // Walks back including the current section; sections with a null SectPr are passed
            // over, not treated as breaking the chain.
            for (int position = index; position >= 0; position--)
            {
                XElement? sectPr = sections[position].SectPr;
                if (sectPr is not null)
                {
                    string? id = ExplicitReference(sectPr, kind, type);
                    if (id is not null)
                    {
                        return id;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The part id a section's page-1 header or footer references: the
        /// <c>first</c> runner when one is in effect, else the <c>default</c> one
        /// (Word "links to previous").
        /// </summary>
        public static string? PageOneReference(IReadOnlyList<Section> sections, int index, XName kind)
        {
            // A first reference is taken whenever one resolves, without checking titlePg; callers
            // wanting Word's display rule must test EffectiveTitlePg themselves.
            return EffectiveReference(sections, index, kind, FirstType) ?? EffectiveReference(sections, index, kind, DefaultType);
        }

        /// <summary>
        /// Whether a section's first page distinguishes its header and footer: the
        /// <c>titlePg</c> of the nearest section at or before it that carries a <c>sectPr</c>.
        /// </summary>
        public static bool EffectiveTitlePg(IReadOnlyList<Section> sections, int index)
        {
            // Only the nearest sectPr decides: an absent titlePg there yields false even if an
            // earlier section set it.
            for (int position = index; position >= 0; position--)
            {
                XElement? sectPr = sections[position].SectPr;
                if (sectPr is not null)
                {
                    return Conversions.CtOnOffToBool(sectPr.Element(XNames.W.titlePg));
                }
            }

            return false;
        }

        /// <summary>
        /// Whether odd and even pages show different headers and footers:
        /// <c>w:evenAndOddHeaders</c> in the document settings, independent of any
        /// section.
        /// </summary>
        public static bool HasEvenAndOddHeaders(DocxDocument document)
        {
            // A missing settings part or root counts as no even/odd distinction.
            return Conversions.CtOnOffToBool(document.MainDocxPart.Settings?.XRoot?.Element(XNames.W.evenAndOddHeaders));
        }

        /// <summary>The reference types a document distinguishes, in order.</summary>
        public static IEnumerable<string> Types(bool titlePg, bool evenOdd)
        {
            // Default is always first, so consumers can rely on index 0 being the fallback type.
            yield return DefaultType;
            if (titlePg)
            {
                yield return (string)RunnerType.First;
            }

            if (evenOdd)
            {
                yield return (string)RunnerType.Even;
            }
        }

        /// <summary>The reference types any of the sections declares for a runner kind.</summary>
        public static IEnumerable<string> TypesPresent(IReadOnlyList<Section> sections, XName kind)
        {
            return sections.Where(section => section.SectPr is not null)
                .SelectMany(section => section.SectPr.AssertNotNull().Elements(kind))
                .Select(reference => reference.Attribute(XNames.W.type)?.Value ?? DefaultType)
                .Distinct();
        }

        /// <summary>The section of each body paragraph, keyed by its element.</summary>
        public static Dictionary<XElement, int> ParagraphSectionIndex(IReadOnlyList<Section> sections)
        {
            Dictionary<XElement, int> map = new Dictionary<XElement, int>();
            for (int index = 0; index < sections.Count; index++)
            {
                foreach (XElement paragraph in sections[index].Paragraphs)
                {
                    map[paragraph] = index;
                }
            }

            return map;
        }

        /// <summary>The section a body paragraph unit belongs to; -1 for a cover unit.</summary>
        public static int IndexOf(ParagraphUnit unit, IReadOnlyDictionary<XElement, int> sectionOf)
        {
            // Cover units, non-body units, units without a source paragraph and paragraphs not
            // indexed all map to -1.
            return unit.Kind == OutOfLineKind.Body && unit.SourceParagraph is { } paragraph && sectionOf.TryGetValue(paragraph, out int index)
                ? index
                : -1;
        }

        /// <summary>The page counts a section's break type admits.</summary>
        public static IReadOnlyCollection<int> ExpectedPageDeltas(IReadOnlyList<Section> sections, int sectionIndex)
        {
            // A missing w:type, or a final section without sectPr, is treated as nextPage.
            string type = sections[sectionIndex].SectPr?.Element(XNames.W.type)?.Attribute(XNames.W.val)?.Value
                ?? "nextPage";

            return type switch
            {
                "evenPage" or "oddPage" => [1, 2],
                "continuous" or "nextColumn" => [0, 1],
                _ => [1]
            };
        }

        public static bool IsMultiColumn(XElement sectPr)
        {
            XElement? cols = sectPr.Element(XNames.W.cols);
            if (cols is null)
            {
                return false;
            }

            // Explicit col children count even when w:num says otherwise; num is consulted only
            // with at most one col.
            if (cols.Elements(XNames.W.col).Count() > 1)
            {
                return true;
            }

            // An unparsable or missing num means single column.
            return int.TryParse(cols.Attribute(XNames.W.num)?.Value, out int num) && num > 1;
        }

        /// <summary>Removes the sectPr's declaration of a kind and type.</summary>
        public static void StripReference(XElement sectPr, XName kind, string type)
        {
            sectPr.Elements(kind)
                .Where(reference => (reference.Attribute(XNames.W.type)?.Value ?? DefaultType) == type)
                .Remove();
        }

        /// <summary>Drops the sectPr's <c>titlePg</c> declaration.</summary>
        public static void RemoveTitlePg(XElement sectPr)
        {
            sectPr.Elements(XNames.W.titlePg).Remove();
        }

        /// <summary>Declares, replacing any earlier one, the part of a kind and type in a sectPr.</summary>
        public static void SetReference(XElement sectPr, XName kind, string type, string id)
        {
            // Stripping first keeps at most one declaration per kind and type; AddFirst puts
            // references ahead of other sectPr children, as the schema orders them first.
            StripReference(sectPr, kind, type);
            // The type is always written explicitly, even for default, so later lookups by type
            // match without relying on the missing-attribute rule.
            sectPr.AddFirst(new XElement(kind,
                new XAttribute(XNames.W.type, type),
                new XAttribute(XNames.R.id, id)));
        }
    }
}
