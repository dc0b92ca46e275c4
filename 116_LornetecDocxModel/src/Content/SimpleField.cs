namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Docx.Model.Extensions;
    using Lornetec.Docx.Model.FieldInstructions;
    using Lornetec.Docx.Model.Packaging;
    using Lornetec.Docx.Model.Parsers;
    using Lornetec.Docx.Schema;
    using Lornetec.Utilities.NetStandard.Extensions;
    using Lornetec.Xml;
    using JetBrains.Annotations;

    /// <summary>
    /// Specifies a field whose content shall be generated programmatically by Word when the field is evaluated.
    /// </summary>
    public class SimpleField : RevisableDocxContentContainer<SimpleField>, IParagraphContent, IField
    {
        /// <summary>
        /// Gets the instruction text.
        /// </summary>
        /// <value>The instruction text.</value>
        [NotNull]
        public string InstructionText { get; }

        /// <summary>
        /// Gets the instruction.
        /// </summary>
        /// <value>The instruction.</value>
        [NotNull]
        public FieldInstruction Instruction { get; }

        /// <summary>
        /// Gets a value indicating whether this field should be locked, so that if
        /// it is dirty, its value is not recalculated when the care path for update-on-load is run.
        /// </summary>
        /// <value>
        /// The lock state.
        /// </value>
        public bool? Lock { get; }

        /// <summary>
        /// Gets a value indicating whether the field needs updating before the
        /// next time its results are displayed.
        /// </summary>
        /// <value>
        /// The dirty state.
        /// </value>
        public bool? Dirty { get; }
        
        /// <summary>
        /// Gets Beginning Character Section Data
        /// </summary>
        /// <value>
        /// The field data.
        /// </value>
        public IReadOnlyXElement FldData { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleField"/> class.
        /// </summary>
        /// <param name="instructionText">The instruction text.</param>
        /// <param name="content">The content.</param>
        /// <param name="fldLock">if set to <c>true</c> if the field should be locked; otherwise, <c>false</c> .</param>
        /// <param name="dirty">if set to <c>true</c> if the field should be marked as dirty; otherwise, <c>false</c> .</param>
        /// <param name="fldData">Beginning Character Section Data</param>
        public SimpleField(string instructionText, IEnumerable<IParagraphContent> content, bool? fldLock, bool? dirty, IReadOnlyXElement fldData)
        {
            // InstructionText is kept word for word next to the parsed Instruction, so that output
            // repeats exactly what was read even if parsing drops detail.
            this.InstructionText = instructionText;
            // Parsing happens once here; the copy constructor and CloneWithoutChildren both depend
            // on this text to rebuild an equal Instruction.
            this.Instruction = FieldInstructionFactory.ParseInstruction(instructionText);
            this.Lock = fldLock;
            this.Dirty = dirty;
            this.FldData = fldData;
            // Children are added last, after every property has been set.
            this.Add(content);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleField"/> class.
        /// </summary>
        /// <param name="other">The other.</param>
        public SimpleField(SimpleField other)
            : base(other)
        {
            // Instruction and FldData are shared with the source; only the children get copied by
            // the base constructor.
            this.InstructionText = other.InstructionText;
            this.Instruction = other.Instruction;
            this.Lock = other.Lock;
            this.Dirty = other.Dirty;
            this.FldData = other.FldData;
        }

        /// <summary>
        /// Converts this SimpleField into an equivalent ComplexField
        /// </summary>
        /// <returns>A <see cref="ComplexField"/> with identical instruction text and children. </returns>
        [NotNull]
        public ComplexField AsComplexField()
        {
            // Revision is carried over so the converted field keeps its tracked-change mark. The
            // children come from this.Content, the same objects, not clones.
            return new ComplexField(this.InstructionText, this.Content, this.Lock, this.Dirty, this.FldData) { Revision = this.Revision };
        }

        /// <summary>
        /// Gets the content.
        /// </summary>
        /// <value>The content.</value>
        public IEnumerable<IParagraphContent> Content => this.Elements().Cast<IParagraphContent>();

        /// <summary>
        /// Returns a clone of this <see cref="DocxContent" />.
        /// </summary>
        /// <returns>
        /// A clone of this instance.
        /// </returns>
        public override DocxContent Clone() => new SimpleField(this);

        /// <inheritdoc />
        public override DocxContentContainer CloneWithoutChildren() =>
            new SimpleField(this.InstructionText, System.Array.Empty<IParagraphContent>(), this.Lock, this.Dirty, this.FldData) { Revision = this.Revision };

        /// <summary>
        /// Returns a serializable version of this instance as an <c>OPCPart</c>.
        /// </summary>
        /// <param name="part">The part context that is used to set rIds appropiately</param>
        /// <returns>
        /// A <see cref="OpcPart" /> equivalent of this <see cref="DocxContent" />.
        /// </returns>
        public override IEnumerable<XElement> ToXElement([NotNull] IModelPartContext part)
        {
            // fldSimple has no tracked-change wrapper of its own, so a revised simple field is
            // written as a complex field, whose runs can each carry the revision.
            if (this.Revision != null)
            {
                // SetRevision is applied again on the converted field even though AsComplexField
                // has already copied Revision; keep both if either changes.
                return this.AsComplexField().SetRevision(this.Revision).ToXElement(part);
            }

            // On this path FldData is never written, so it survives only through the complex-field
            // branch. The children are materialised with ToArray before the XElement is built.
            return new XElement(
                XNames.W.fldSimple,
                new XAttribute(XNames.W.instr, this.InstructionText),
                XNames.W.fldLock.ToAttributeIfNotNull(this.Lock),
                XNames.W.dirty.ToAttributeIfNotNull(this.Dirty),
                this.Content.SelectMany(e => e.ToXElement(part))
                    .ToArray()).ToEnumerable();
        }
    }
}
