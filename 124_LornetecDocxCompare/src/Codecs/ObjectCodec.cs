/*
 * Gives each w:object element a special character chosen by its content, so objects with matching
 * normalised markup and image hash share a character and different ones get fresh characters.
 * GetKey builds an ObjectKey from the element and its part. The codec's dictionary maps each key
 * to its character for as long as the codec instance lives. Decode turns difference atoms back
 * into object diff elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs
{
    /// <summary>
    /// Value identity of an object: normalised descendant markup plus an optional image hash,
    /// compared by ordinal string equality.
    /// </summary>
    internal readonly struct ObjectKey : IEquatable<ObjectKey>
    {
        private readonly string _normalisedMarkup;
        private readonly string? _imageHash;

        public ObjectKey(string normalisedMarkup, string? imageHash)
        {
            _normalisedMarkup = normalisedMarkup;
            _imageHash = imageHash;
        }

        public bool Equals(ObjectKey other)
        {
            return _normalisedMarkup == other._normalisedMarkup && _imageHash == other._imageHash;
        }

        public override bool Equals(object? obj)
        {
            return obj is ObjectKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 before the XOR mixes the markup hash. Overflow wraps inside
                // unchecked, and a null image hash contributes 0.
                return (_normalisedMarkup.GetHashCode() * 397) ^ (_imageHash?.GetHashCode() ?? 0);
            }
        }
    }

    internal class ObjectCodec : IXElementCodec
    {
        private readonly SpecialCharacterManager _characterManager;
        /// <summary>
        /// The dictionary is shared across every Encode call on this instance, so a key seen
        /// earlier reuses its character.
        /// </summary>
        private readonly Dictionary<ObjectKey, char> _objectSpecialCharacters;

        public ObjectCodec(SpecialCharacterManager characterManager)
        {
            _objectSpecialCharacters = new Dictionary<ObjectKey, char>();
            _characterManager = characterManager;
        }

        public IEnumerable<Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors, IReadOnlyDocxPart part)
        {
            Assert.That(element.Name == XNames.W.@object);
            ancestors.Push(element);

            var objectCharacter = GetObjectSpecialCharacter(element, part);
            var objectAtom = Atom.From(objectCharacter, element, ancestors);
            yield return objectAtom;
            
            ancestors.Pop();
        }

        private char GetObjectSpecialCharacter(IReadOnlyXElement element, IReadOnlyDocxPart part)
        {
            var key = GetKey(element, part);

            if (_objectSpecialCharacters.TryGetValue(key, out var result))
            {
                return result;
            }

            // A new key takes the next character from the manager and is cached. A later object
            // with an equal key, such as the same markup with a different v:shape id, then gets
            // this same character.
            result = _characterManager.GetNextSpecialCharacter(GetType());
            _objectSpecialCharacters[key] = result;
            return result;
        }

        /// <summary>
        /// These attributes are left out of the key (VML type, id and style, shape ids, paraId,
        /// editId, anchorId and r:id), so objects that differ only in these values produce equal
        /// keys.
        /// </summary>
        private static readonly HashSet<XName> UnstableAttributeNames = new HashSet<XName>()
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
        
        private static ObjectKey GetKey(IReadOnlyXElement element, IReadOnlyDocxPart part)
        {
            // Zero-weight elements and the OLEObject element are dropped from the markup record.
            var markupToIgnore = new HashSet<XName>(MarkupClass.ZeroWeightElements.Concat(new[]
            {
                XNames.O.OLEObject,
            }));

            string? imageHash = null;
            if (element.Descendants(XNames.VML.imagedata).FirstOrDefault() is { } imageData)
            {
                // The first VML imagedata descendant is asserted to have an r:id, and the image it
                // targets in this part is hashed into the key.
                var rTarget = imageData.Attribute(XNames.R.id).AssertNotNull().Value;
                imageHash = ImageUtils.GetImageHash(part, rTarget, true);
            }

            var normalisedMarkup = element.Descendants(null, e => e.Name != XNames.O.OLEObject)
                .Where(d => !markupToIgnore.Contains(d.Name))
                .Select(d =>
                {
                    // Attributes are sorted by local name so that their order in the source does
                    // not change the key. Attributes in the DR namespace are excluded.
                    var formattedAttribute = string.Join("\t", d.Attributes()
                        .Where(a => a.Name.Namespace != DR.Namespace && !a.Name.IsAnyOf(UnstableAttributeNames))
                        .OrderBy(a => a.Name.LocalName));

                    // Text is recorded only for leaf elements, so a parent's value does not repeat
                    // its children's text.
                    var output = d.Elements().Any() ? "" : d.Value;
                    return $"{d.Name.LocalName}\\t{formattedAttribute}\\t{output}";
                })
                .StringConcat();
            
            return new ObjectKey(normalisedMarkup, imageHash);
        }

        public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
        {
            // Either side may be absent, and its element is then passed on as null.
            return dAtoms.Select(atom => DiffObject.From(atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType));
        }
    }
}
