/*
 * Models a field with two separate parts: instruction content held in a private Body, and result
 * content held as this container's own children. The instruction text is assembled on first read
 * by joining InstrText values, including those of nested fields, and is then parsed into a
 * FieldInstruction; both results are cached. Revision tags and run styling applied to the field
 * are pushed down into the instruction content. Serialization writes a DR.complexField element
 * with separate instruction and content children.
 */
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.FieldInstructions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content
{
    public class ComplexField : RevisableDocxContentContainer<ComplexField>,
        IParagraphContent,
        IRedlineHiddenAnnotation,
        IField
    {
        private readonly Body _instructions;
        private readonly bool? _lock;
        private readonly bool? _dirty;
        private readonly IReadOnlyXElement? _fldData;
        private bool redlineHidden;
        /// <summary>
        /// Both caches are filled lazily and nothing in this class clears them, so instructions
        /// changed after the first read keep the old text and parse.
        /// </summary>
        private string? _instructionText;
        private FieldInstruction? _instruction;
        private Style<RunProperties> _runStyle = new() { Properties = RunProperties.Empty };

        public DocxContentContainer Instructions => _instructions;
        public bool? Lock => _lock;
        public bool? Dirty => _dirty;
        public IReadOnlyXElement? FldData => _fldData;
        public Style<RunProperties> RunStyle { get => _runStyle; set => _runStyle = value; }
        public bool RedlineHidden { get => redlineHidden; set => redlineHidden = value; }
        /// <summary>
        /// Instruction items go into the private body, while content items become this container's
        /// own children.
        /// </summary>
        public ComplexField(
            IEnumerable<IDocxContent> instructions,
            IEnumerable<IDocxContent> content,
            bool? fldLock,
            bool? dirty,
            IReadOnlyXElement? fldData)
        {
            _instructions = new();
            _instructions.Add(instructions);
            Add(content);

            _lock = fldLock;
            _dirty = dirty;
            _fldData = fldData;
        }

        /// <summary>
        /// Wraps the text in a single InstrText inside one Paragraph and puts all content into one
        /// Paragraph, so ParagraphSpan is 1 + 1 - 1 = 1.
        /// </summary>
        public ComplexField(
            string instructionText,
            IEnumerable<IParagraphContent> content,
            bool? fldLock = null,
            bool? dirty = null,
            IReadOnlyXElement? fldData = null)
        {
            _instructions = new();

            var instructionTextElement = new InstrText(instructionText);
            var instructionParagraph = new Paragraph();
            instructionParagraph.Add(instructionTextElement);

            _instructions.Add(instructionParagraph);

            var contentParagraph = new Paragraph();
            contentParagraph.Add(content);
            Add(contentParagraph);

            _lock = fldLock;
            _dirty = dirty;
            _fldData = fldData;
        }

        /// <summary>
        /// Instructions are deep-cloned through Body.Clone, while FldData and RunStyle are assigned
        /// directly. The caches are not copied, so the copy computes them again on first access.
        /// </summary>
        public ComplexField(ComplexField other) : base(other)
        {
            _instructions = (Body)other._instructions.Clone();
            _lock = other.Lock;
            _dirty = other.Dirty;
            _fldData = other.FldData;
            RunStyle = other.RunStyle;
            RedlineHidden = other.RedlineHidden;
        }

        public IEnumerable<IDocxContent> Content => Elements();

        public string InstructionText => _instructionText ??= GetInstructionText(_instructions);
        /// <summary>
        /// The ComplexField test must come before the general container test. A nested field's
        /// instructions live in its private body and not in Elements(), so testing the container
        /// first would read its result content instead. For example, InstrText " PAGE " followed by
        /// a nested field whose text is "X" gives " PAGE X".
        /// </summary>
        private static string GetInstructionText(DocxContentContainer container)
        {
            return container.Elements().Select(d => d is InstrText i
                ? i.Value
                : d is ComplexField c
                    ? c.InstructionText
                    : d is DocxContentContainer container ? GetInstructionText(container) : string.Empty).StringConcat();
        }

        public FieldInstruction Instruction => _instruction ??= FieldInstructionFactory.ParseInstruction(InstructionText);

        /// <summary>
        /// Adds the top-level instruction elements to the content elements and subtracts one. For
        /// example, 2 instruction paragraphs and 3 content paragraphs give 4, and a field empty in
        /// both parts gives -1.
        /// </summary>
        public int ParagraphSpan => Instructions.Elements().Count() + Content.Count() - 1;

        public override ComplexField SetRevision(Revision tag)
        {
            // The base tags this container first; each instruction element that is an
            // IRevisionPropagator then receives the same tag.
            base.SetRevision(tag);
            foreach (var element in Instructions.Elements<IRevisionPropagator>())
            {
                element.SetRevision(tag);
            }

            return this;
        }

        public override DocxContent Clone()
        {
            return new ComplexField(this);
        }

        public override DocxContentContainer CloneWithoutChildren()
        {
            // Keeps Lock, Dirty, FldData and Revision, but leaves RunStyle and RedlineHidden at
            // their defaults.
            return
                new ComplexField(
                    Array.Empty<IDocxContent>(),
                    Array.Empty<IDocxContent>(),
                    Lock,
                    Dirty,
                    FldData) { Revision = Revision };
        }

        /// <summary>
        /// Children are serialized with a null part context. Lock and dirty become attributes on
        /// the instructions element, and FldData is added after both child elements.
        /// </summary>
        public override IEnumerable<XElement> ToXElement(IModelPartContext? part)
        {
            yield return
                new(
                    DR.complexField,
                    new XElement(
                        DR.complexFieldInstructions,
                        Conversions.ToAttributeIfNotNull(XNames.W.fldLock, Lock),
                        Conversions.ToAttributeIfNotNull(XNames.W.dirty, Dirty),
                        _instructions.Elements().SelectMany(p => p.ToXElement(null)).ToArray()),
                    new XElement(
                        DR.complexFieldContent,
                        Content.SelectMany(p => p.ToXElement(null)).ToArray()),
                    FldData);
        }

        /// <summary>
        /// Updates the field's own RunStyle and every InstrText anywhere in the instructions; the
        /// result content is left unchanged.
        /// </summary>
        public void AddDefaultRunStylingProperty(StyleProperty property)
        {
            RunStyle = RunStyle.WithProperty(property);
            foreach (var instrText in _instructions.Descendants<InstrText>())
            {
                instrText.Style = instrText.Style.WithProperty(property);
            }
        }
    }
}
