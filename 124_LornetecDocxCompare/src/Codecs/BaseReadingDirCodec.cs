/*
 * Turns an element whose name the subclass supplies into one atom whose character stands for the
 * element's w:val value, and turns compared atoms back into DiffReadingDir elements. Encode and
 * GetCharFor share a per-instance map. Equal values on either compared side get the same character
 * and so match in the diff. Each value not seen before draws a fresh character from the
 * SpecialCharacterManager.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Compare.Codecs
{
    internal abstract class BaseReadingDirCodec : IXElementCodec
    {
        private readonly SpecialCharacterManager _specialCharacterManager;
        private readonly XName _xName;

        /// <summary>
        /// Per-instance cache from w:val text to its assigned character; it grows for the lifetime
        /// of the codec and is never cleared.
        /// </summary>
        private readonly Dictionary<string, char> _keyToSpecialCharacterMap = new();

        protected BaseReadingDirCodec(SpecialCharacterManager characterManager, XName name)
        {
            _specialCharacterManager = characterManager;
            _xName = name;
        }


        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part
        )
        {
            Assert.That(element.Name == _xName, "element.Name == _xName");
            // The element is pushed so the atom's ancestor chain includes the element itself, and
            // popped after so the caller's stack is left as it was.
            ancestors.Push(element);
            // A missing w:val attribute falls back to the empty string and is keyed like any other
            // value.
            var new_val = element.Attribute(XNames.W.val)?.Value ?? "";
            yield return Atom.From(GetCharFor(new_val), element, ancestors);
            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth
        )
        {
            // Materialized only to run the assertion; each atom must come from an element with
            // this codec's name at the given depth.
            var differenceAtoms = dAtoms as IReadOnlyList<IDifferenceAtom> ?? dAtoms.ToArray();
            Assert.That(differenceAtoms.All(atom => _xName == atom.GetAncestorType(depth)),
                "differenceAtoms.All(atom => _xName == atom.GetAncestorType(depth))");

            return dAtoms
                .Select(
                    atom => DiffReadingDir.From(
                        atom.LeftAtom?.Element,
                        atom.RightAtom?.Element,
                        atom.ChangeType
                    )
                );
        }

        #region Private Methods

        private char GetCharFor(string key)
        {
            // The first sighting of a key allocates a character tagged with the concrete subclass
            // type, and later sightings reuse it.
            if (!_keyToSpecialCharacterMap.TryGetValue(key, out char c))
            {
                c = _specialCharacterManager.GetNextSpecialCharacter(GetType());
                _keyToSpecialCharacterMap.Add(key, c);
            }
            return c;
        }

        #endregion
    }
}
