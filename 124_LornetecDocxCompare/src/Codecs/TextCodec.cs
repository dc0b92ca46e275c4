/*
 * Splits the text of a w:t element into one atom per character and decodes a whole run of
 * difference atoms into a single DiffText. Text is first passed through TolerantNormalize, and
 * chars listed in CharCode.InvisibleChars are dropped, so they never take part in the comparison.
 */
using System;
using System.Collections.Generic;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class TextCodec : IXElementCodec
    {
        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part)
        {
            Assert.That(element.Name == XNames.W.t, "element.Name == W.t");

            ancestors.Push(element);

            // Indexing runs over the normalized string, so its chars, not the raw element value,
            // become atoms.
            var contents = element.Value.TolerantNormalize();

            for (var i = 0; i < contents.Length; i++)
            {
                var c = contents[i];

                if (CharCode.InvisibleChars.Contains(c))
                    continue;

                // Each atom is tied to the same w:t element; for example "ab" gives an 'a' atom
                // and a 'b' atom. An empty or all-invisible text gives no atoms.
                yield return Atom.From(c, element, ancestors);
            }

            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth)
        {
            // All difference atoms go into one collection and come back as a single DiffText at
            // the given depth.
            yield return DiffText.From(dAtoms.ToReadOnlyCollection(), depth);
        }
    }
}
