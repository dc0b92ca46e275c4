/*
 * Encodes each w:pict element as a single atom when image, text-box or watermark comparison
 * applies to it, and otherwise hands it to the default codec. The atom's character comes from a
 * key built from the hash of the first VML imagedata's image plus a string record of the element's
 * descendants. Picts with the same image and markup therefore share a character and match in the
 * diff. Create returns the default codec directly when a config turns all three comparisons off.
 * Decode maps each compared atom to a DiffPict from its left and right elements.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Compare.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Lornetec.Docx.Compare.Codecs
{
    /// <summary>
    /// Codec which uses a special character for any `w:pict` or `mc:AlternateContent` `w:pict` element.
    /// The encoded key is made up of image hashes and other properties of the element.
    /// </summary>
    internal class PictCodec : IXElementCodec
    {
        private readonly SpecialCharacterManager _specialCharacterManager;
        private readonly PreAlignedElements _preAlignedElements;
        private readonly Config.DocxCompareConfig _config;
        private readonly IXElementCodec _defaultCodec;

        /// <summary>
        /// Identifier, shape-reference and style attributes are left out of the key, so picts that
        /// differ only in these values get the same character.
        /// </summary>
        private static readonly HashSet<XName> s_ignoredAttributes = new HashSet<XName>
        {
            XNames.VMLUnprefixed.type,
            XNames.VMLUnprefixed.id,
            XNames.VMLUnprefixed.style,
            XNames.VMLUnprefixed.ShapeID,
            XNames.W.shapeid,
            XNames.W.shapeId,
            XNames.W14.paraId,
            XNames.W14.editId,
            XNames.WP14.anchorId,
            XNames.WP14.editId,
            XNames.R.id,
        };

        private PictCodec(
            SpecialCharacterManager characterManager,
            PreAlignedElements preAlignedElements,
            Config.DocxCompareConfig config,
            IXElementCodec defaultCodec
        )
        {
            _specialCharacterManager = characterManager;
            _preAlignedElements = preAlignedElements;
            _config = config;
            _defaultCodec = defaultCodec;
        }

        public static IXElementCodec Create(
            SpecialCharacterManager characterManager,
            Config.DocxCompareConfig config,
            PreAlignedElements preAlignedElements,
            IXElementCodec defaultCodec)
        {
            // With all three options off, no pict would get special handling, so the default codec
            // is returned instead; a null config still builds a PictCodec.
            if (config is not null && !config.CompareImages && !config.CompareTextBoxes && !config.CompareWatermarks)
            {
                return defaultCodec;
            }
            return new PictCodec(characterManager, preAlignedElements, config, defaultCodec);
        }

        /// <summary>
        /// Per-instance cache from pict key to character, shared by every Encode call on this
        /// codec.
        /// </summary>
        private Dictionary<PictKey, char> _pictKeyToSpecialCharacterMap = new();

        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part)
        {
            Assert.That(element.Name == XNames.W.pict, "Expected pict element.");

            // For example, with images off and text boxes on, a pict containing w:txbxContent gets
            // a special character; one without it still gets one only if watermarks are on and it
            // is a watermark pict.
            if (!_config.CompareImages)
            {
                if (!_config.CompareTextBoxes || !element.Descendants(XNames.W.txbxContent).Any())
                {
                    if (!_config.CompareWatermarks || !WatermarkUtils.IsWatermarkPict(element, part))
                    {
                        return _defaultCodec.Encode(codecCore, element, ancestors, part);
                    }
                }
            }

            char c = GetCharFor(element, part);

            // The element is pushed so the atom's ancestors include the pict itself, and popped to
            // restore the caller's stack.
            ancestors.Push(element);
            Atom atom = Atom.From(c, element, ancestors);
            ancestors.Pop();

            return atom.ToEnumerable();
        }

        public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
        {
            IReadOnlyList<IDifferenceAtom> atoms = dAtoms as IReadOnlyList<IDifferenceAtom> ?? dAtoms.ToArray();

            return atoms.Select(
                atom => DiffPict.From(
                    atom.LeftAtom?.Element,
                    atom.RightAtom?.Element,
                    atom.ChangeType
                )
            );
        }

        #region Private Methods

        private char GetCharFor(IReadOnlyXElement element, IReadOnlyDocxPart part)
        {
            var key = GetKey(element, part);

            // A key already seen returns its character; a new key takes the next special character
            // for this codec type.
            if (_pictKeyToSpecialCharacterMap.TryGetValue(key, out char c))
                return c;

            c = _specialCharacterManager.GetNextSpecialCharacter(GetType());
            _pictKeyToSpecialCharacterMap[key] = c;

            return c;
        }

        private PictKey GetKey(IReadOnlyXElement element, IReadOnlyDocxPart part)
        {
            string? imageHash = null;

            // Only the first v:imagedata is considered; its relationship id is resolved through
            // the part to an image hash. Without one the hash stays null and the key rests on the
            // markup record alone.
            string? rid = element.Descendants(XNames.VML.imagedata).FirstOrDefault()?.Attribute(XNames.R.id)?.Value;
            if (rid is not null)
            {
                imageHash = Utils.ImageUtils.GetImageHash(part, rid, true);
            }

            // Filter for the descendant walk: rejects elements that were already pre-aligned and
            // w:sdtPr.
            bool IsTraversable(IReadOnlyXElement e)
            {
                if (_preAlignedElements.Contains(e)) return false;
                // Skip sdtPr entirely.
                if (e.Name == XNames.W.sdtPr) return false;
                return true;
            }

            // Each kept descendant contributes its local name, then either its pre-aligned
            // encoding character or its non-ignored, non-DR attributes sorted by local name (so
            // attribute order does not matter), followed by its text only when it has no child
            // elements. Zero-weight elements are dropped from the record.
            string recordId = element.Descendants(null, IsTraversable)
                .Where(e => !MarkupClass.ZeroWeightElements.Contains(e.Name))
                .Select(e => _preAlignedElements.TryGetEncodingChar(e, out char ch)
                    ? $"{e.Name.LocalName}\\t{ch}"
                    : string.Concat(
                        e.Name.LocalName,
                        "\\t",
                        String.Join("\t", e.Attributes().Where(
                            a => a.Name.Namespace != DR.Namespace && !a.Name.IsAnyOf(s_ignoredAttributes)).OrderBy(a => a.Name.LocalName)),
                        "\\t",
                        e.Elements().Any() ? "" : e.Value))
                .StringConcat();

            // The image hash and the markup record together form the dictionary key used by
            // GetCharFor.
            return new PictKey(recordId, imageHash);
        }

        #endregion
    }
}
