/*
 * Encodes an Office Math element as a single atom whose character depends on whether the element
 * is oMath or oMathPara, using two characters reserved in the constructor. Decode maps difference
 * atoms back into math diff elements, one per atom. As with other codecs, the element is pushed on
 * the ancestor stack while its atom is made and popped after the atom has been consumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class OMathCodec : IXElementCodec
    {
        private readonly char _oMathSpecialCharacter;
        private readonly char _oMathParaSpecialCharacter;

        public OMathCodec(SpecialCharacterManager characterManager)
        {
            // Two separate characters are reserved so that inline math and paragraph math never
            // share a character.
            _oMathSpecialCharacter = characterManager.GetNextSpecialCharacter<OMathCodec>();
            _oMathParaSpecialCharacter = characterManager.GetNextSpecialCharacter<OMathCodec>();
        }
        
        public IEnumerable<Atom> Encode(XElementCodecCore codecCore, 
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors, 
            IReadOnlyDocxPart part)
        {
            ancestors.Push(element);

            var oMathSpecialCharacter = GetOMathSpecialCharacter(element.Name);
            var oMathAtom = Atom.From(oMathSpecialCharacter, element, ancestors);
            yield return oMathAtom;
            
            ancestors.Pop();
        }

        private char GetOMathSpecialCharacter(XName xName)
        {
            // Only the local name is tested, not the namespace; for example, any element whose
            // local name is oMathPara gets the second character.
            switch (xName.LocalName)
            {
                case "oMath":
                    return _oMathSpecialCharacter;
                case "oMathPara":
                    return _oMathParaSpecialCharacter;
                default:
                    // Because Encode is an iterator, this exception surfaces when the returned
                    // sequence is first enumerated, after the element has already been pushed.
                    throw new Math.MathCompareException("expected oMath or oMathPara");
            }
        }

        public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
        {
            return dAtoms.Select(DiffOMath.From);
        }
    }
}
