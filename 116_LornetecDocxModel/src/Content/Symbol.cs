/*
 * Represents a symbol character with its font as run content, and serializes it as a w:sym element
 * placed inside a styled run. The character is written as a hexadecimal code, and the finished run
 * is passed to Wrap with the inherited Revision.
 */
using System;
using System.Collections.Generic;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    public class Symbol : StyledDocxRunContent<Symbol>
    {
        private readonly char _character;
        private readonly string _font;

        public char Character => _character;

        public string Font => _font;

        public Symbol(char character, string font)
        {
            _character = character;
            _font = font;
        }

        /// <summary>
        /// Cloning constructor.
        /// </summary>
        public Symbol(Symbol other) : base(other)
        {
            _character = other.Character;
            _font = other.Font;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public override DocxContent Clone() => new Symbol(this);

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            var run = GetStyledRun();
            var character = Convert.ToString(Character, 16);
            var characterAttribute = new XAttribute(XNames.W.@char, character);
            var fontAttribute = Conversions.ToAttributeIfNotNull(XNames.W.font, Font);
            // The font attribute is added before the char attribute.
            var sym = new XElement(XNames.W.sym, fontAttribute, characterAttribute);
            run.Add(sym);

            yield return run.Wrap(Revision);
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // This shows the character itself, not the hex code written to XML. For example, 'A'
            // prints as "Symbol A" while the XML carries "41".
            return $"Symbol {Character}";
        }
    }
}
