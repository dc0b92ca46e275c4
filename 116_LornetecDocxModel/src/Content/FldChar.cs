namespace Lornetec.Docx.Model.Content
{
    using System;
    using System.Collections.Generic;
    using Lornetec.Docx.Model.Extensions;
    using Lornetec.Docx.Model.Packaging;
    using Lornetec.Docx.Model.Parsers;
    using Lornetec.Docx.Schema;
    using Lornetec.Utilities.NetStandard.Extensions;
    using Lornetec.Xml;
    using JetBrains.Annotations;

    /// <summary>
    /// A field character, used to define the parts of a complex field.
    /// </summary>
    /// <seealso cref="DocxContent" />
    public class FldChar : StyledDocxRunContent<FldChar>
    {
        /// <summary>
        /// <![CDATA[
        /// • Begin: Indicates the start of the field.
        /// • Separate: Indicates the end of the field instruction region and start of the field result.
        /// • End: Indicates the end of the field.
        ///]]>
        /// </summary>
        /// <value>
        /// The type of the field character
        /// </value>
        public FldCharType Type { get; }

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
        /// Initializes a new instance of the <see cref="FldChar" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="fldLock">if set to <c>true</c> if the field should be locked; otherwise, <c>false</c> .</param>
        /// <param name="dirty">if set to <c>true</c> if the field should be marked as dirty; otherwise, <c>false</c> .</param>
        /// <param name="fldData">Beginning Character Section Data</param>
        public FldChar(FldCharType type, bool? fldLock = default, bool? dirty = default, IReadOnlyXElement fldData = default)
        {
            // Lock, Dirty and FldData may all stay null; a null Lock or Dirty is left out of the
            // output rather than written as false.
            this.Type = type;
            this.Lock = fldLock;
            this.Dirty = dirty;
            this.FldData = fldData;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FldChar"/> class.
        /// </summary>
        /// <param name="other">The other.</param>
        public FldChar(FldChar other)
            : base(other)
        {
            // FldData is shared with the source, not deep-copied, so the clone and the original
            // point at the same element.
            this.Type = other.Type;
            this.Lock = other.Lock;
            this.Dirty = other.Dirty;
            this.FldData = other.FldData;
        }

        /// <summary>
        /// Returns a clone of this <see cref="DocxContent" />.
        /// </summary>
        /// <returns>
        /// A clone of this instance.
        /// </returns>
        public override DocxContent Clone() => new FldChar(this);

        /// <summary>
        /// Returns a serializable version of this instance as an <c>OPCPart</c>.
        /// </summary>
        /// <param name="part">The part context that is used to set rIds appropiately</param>
        /// <returns>
        /// A <see cref="OpcPart" /> equivalent of this <see cref="DocxContent" />.
        /// </returns>
        public override IEnumerable<XElement> ToXElement([NotNull] IModelPartContext part)
        {
            // The enum name is lower-cased to match the schema values, so a member named Begin is
            // written as "begin"; renaming an enum member changes the XML.
            var fldChar = this.Type.ToString().ToLowerInvariantQuiet();
            // The attribute order here only affects how the output looks, but FldData goes last so
            // that it ends up as the child of the field character.
            var fldCharElement = new XElement(
                XNames.W.fldChar,
                new XAttribute(XNames.W.fldCharType, fldChar),
                XNames.W.fldLock.ToAttributeIfNotNull(this.Lock),
                XNames.W.dirty.ToAttributeIfNotNull(this.Dirty),
                this.FldData);
            // The field character sits inside a run that carries this object's style, because a
            // run cannot be empty.
            var element = this.GetStyledRun();
            element.Add(fldCharElement);
            // Wrap applies the tracked-change mark to the run, so a deleted or inserted marker
            // keeps its revision when it is written out.
            yield return element.Wrap(this.Revision);
        }

        /// <inheritdoc />
        public override string ToString() => $"{nameof(FldChar)} {this.Type}";
    }
}
