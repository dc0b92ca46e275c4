using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Diff.Atom
{
    // An Atom is a single character atom in our documents
    // All our XML to text processing assumes Atoms are characters and that Characters within the text Equate to Atoms
    // An Atom is described by the text it represents and the XML ancestry of XElements to the root
    // Two atoms may be matched based on the atom, so long as their ancestry is is "equivalent"
    // There is room for optimisation here, a single A<A<B>> atom could be shared by multiple characters
    internal class Atom
    {
        public char Value { get; }

        public IReadOnlyXElement Element { get; }

        public IReadOnlyList<IReadOnlyXElement> Ancestors { get; }

        /// <summary>
        /// Ancestors are copied to an array so later changes to the caller's sequence or stack do
        /// not alter this atom.
        /// </summary>
        private Atom(char value, IReadOnlyXElement element, IEnumerable<IReadOnlyXElement> ancestors)
        {
            this.Value = value;
            this.Element = element;
            this.Ancestors = ancestors.ToArray();
        }

        /// <summary>
        /// A stack enumerates top first, so reversing yields the chain from root down to the
        /// innermost element; Ancestors[0] is the root.
        /// </summary>
        public static Atom From(char value, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors)
        {
            return new Atom(value, element, ancestors.Reverse());
        }

        public override string ToString()
        {
            var chain = string.Join("> ", Ancestors.Select(e => e.Name.LocalName));
            return $"Atom: {this.Value} ({chain})";
        }
    }
}
