using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Paragraph element.
    /// </summary>
    public class Paragraph : DocxContentContainer, IBlockContent, IRevisionPropagator
    {
        private Style<ParagraphProperties> style;
        private Style<RunProperties> paragraphMarkerStyle;
        private Style<SectionProperties> sectionStyle;
        private Revision paragraphMarkerRevision;

        /// <summary>
        /// Initializes a new instance of the <see cref="Paragraph"/> class.
        /// </summary>
        public Paragraph()
        {
            // Both styles start as empty styles, not null, so serialization can test IsEmpty
            // without a null check. The section style and marker revision start null.
            this.style = new Style<ParagraphProperties> { Properties = ParagraphProperties.Empty };
            this.paragraphMarkerStyle = new Style<RunProperties> { Properties = RunProperties.Empty };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Paragraph"/> class.
        /// </summary>
        /// <param name="content">A <see cref="IDocxContent"/> collection.</param>
        public Paragraph(IEnumerable<IParagraphContent> content)
        {
            this.style = new Style<ParagraphProperties> { Properties = ParagraphProperties.Empty };
            this.paragraphMarkerStyle = new Style<RunProperties> { Properties = RunProperties.Empty };
            this.Add(content);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Paragraph"/> class.
        /// </summary>
        /// <param name="content">An array of <see cref="IDocxContent"/>.</param>
        public Paragraph(params IParagraphContent[] content)
            : this((IEnumerable<IParagraphContent>)content)
        {
        }

        /// <summary>
        /// Copies the paragraph's settings and its children (children that already have a parent
        /// are cloned as they are added).
        /// </summary>
        protected Paragraph(Paragraph other)
            : this(other.Content)
        {
            this.style = other.style;
            this.sectionStyle = other.sectionStyle;
            this.paragraphMarkerRevision = other.paragraphMarkerRevision;
            this.paragraphMarkerStyle = other.paragraphMarkerStyle;
            this.PreviousNumberingValue = other.PreviousNumberingValue;
            this.CurrentNumberingValue = other.CurrentNumberingValue;
            this.PreviousAbstractNumId = other.PreviousAbstractNumId;
            this.CurrentAbstractNumId = other.CurrentAbstractNumId;
            this.PreviousNumPath = other.PreviousNumPath;
            this.CurrentNumPath = other.CurrentNumPath;
            this.OriginalParagraphIndex = other.OriginalParagraphIndex;
            this.CurrentParagraphIndex = other.CurrentParagraphIndex;
            this.RevisionParaId = other.RevisionParaId;
            this.MarkRevisionParaId = other.MarkRevisionParaId;
        }

        /// <inheritdoc/>
        public IEnumerable<IParagraphContent> Content => this.Elements().Cast<IParagraphContent>();

        /// <summary>
        /// Previous numbering value, written as a custom attribute of the w:p element.
        /// </summary>
        public string PreviousNumberingValue { get; set; }

        /// <summary>
        /// Current numbering value, written as a custom attribute of the w:p element.
        /// </summary>
        public string CurrentNumberingValue { get; set; }

        /// <summary>
        /// Previous abstract numbering id, written as a custom attribute of the w:p element.
        /// </summary>
        public string PreviousAbstractNumId { get; set; }

        /// <summary>
        /// Current abstract numbering id, written as a custom attribute of the w:p element.
        /// </summary>
        public string CurrentAbstractNumId { get; set; }

        /// <summary>
        /// Previous numbering path, written as a custom attribute of the w:p element.
        /// </summary>
        public string PreviousNumPath { get; set; }

        /// <summary>
        /// Current numbering path, written as a custom attribute of the w:p element.
        /// </summary>
        public string CurrentNumPath { get; set; }

        /// <summary>
        /// Original paragraph index, written as a custom attribute of the w:p element.
        /// </summary>
        public int? OriginalParagraphIndex { get; set; }

        /// <summary>
        /// Current paragraph index, written as a custom attribute of the w:p element.
        /// </summary>
        public int? CurrentParagraphIndex { get; set; }

        /// <summary>
        /// Revision paragraph id, written as a custom attribute of the w:p element.
        /// </summary>
        public string RevisionParaId { get; set; }

        /// <summary>
        /// Mark revision paragraph id, written as a custom attribute of the w:p element.
        /// </summary>
        public string MarkRevisionParaId { get; set; }

        /// <inheritdoc />
        public override DocxContentContainer CloneWithoutChildren()
            => new Paragraph
            {
                Style = Style,
                SectionStyle = SectionStyle,
                ParagraphMarkerRevision = ParagraphMarkerRevision,
                ParagraphMarkerStyle = ParagraphMarkerStyle,
                PreviousNumberingValue = PreviousNumberingValue,
                CurrentNumberingValue = CurrentNumberingValue,
                PreviousAbstractNumId = PreviousAbstractNumId,
                CurrentAbstractNumId = CurrentAbstractNumId,
                PreviousNumPath = PreviousNumPath,
                CurrentNumPath = CurrentNumPath,
                OriginalParagraphIndex = OriginalParagraphIndex,
                CurrentParagraphIndex = CurrentParagraphIndex,
                RevisionParaId = RevisionParaId,
                MarkRevisionParaId = MarkRevisionParaId
            };

        /// <summary>
        /// Paragraph style.
        /// </summary>
        public Style<ParagraphProperties> Style
        {
            get => this.style;
            set => this.style = value;
        }

        /// <summary>
        /// Sets the specified paragraph property definition. The properties can be null or contain properties
        /// that should override the paragraph's style.
        /// </summary>
        /// <param name="style">Paragraph style properties for this paragraph.</param>
        /// <returns>This <see cref="Paragraph"/> instance.</returns>
        public Paragraph SetStyle(Style<ParagraphProperties> style)
        {
            // A null style is replaced with an empty one, so ToXElement can always read
            // Style.IsEmpty.
            this.style = style ?? new() { Properties = ParagraphProperties.Empty };
            return this;
        }

        /// <summary>
        /// Sets the style revision for paragraph properties.
        /// </summary>
        /// <param name="revision">StyleRevision for ParagraphProperties, storing old properties.</param>
        /// <returns>This <see cref="Paragraph"/> instance.</returns>
        public Paragraph SetStyleRevision(StyleRevision<ParagraphProperties> revision)
        {
            // The record copy keeps the properties and swaps only the revision; other holders of
            // the old style are not affected.
            this.style = this.style with { Revision = revision };
            return this;
        }

        /// <summary>
        /// Section properties.
        /// </summary>
        public Style<SectionProperties> SectionStyle
        {
            get => this.sectionStyle;
            set => this.sectionStyle = value;
        }

        /// <summary>
        /// Sets the specified section property definition.
        /// </summary>
        /// <param name="style">Section style.</param>
        /// <returns>This <see cref="Paragraph"/> instance.</returns>
        public Paragraph SetSectionStyle(Style<SectionProperties> style)
        {
            this.SectionStyle = style;
            return this;
        }

        /// <summary>
        /// Custom style of paragraph mark.
        /// </summary>
        public Style<RunProperties> ParagraphMarkerStyle
        {
            get => this.paragraphMarkerStyle;
            set => this.paragraphMarkerStyle = value;
        }

        /// <summary>
        /// Sets the specified run property definition for a mark.
        /// </summary>
        /// <param name="style">Style.</param>
        /// <returns>This <see cref="Paragraph"/> instance.</returns>
        public Paragraph SetParagraphMarkerStyle(Style<RunProperties> style)
        {
            this.ParagraphMarkerStyle = style;
            return this;
        }

        /// <summary>
        /// Run property revision of paragraph marker.
        /// </summary>
        public Revision ParagraphMarkerRevision
        {
            get => this.paragraphMarkerRevision;
            set => this.paragraphMarkerRevision = value;
        }

        /// <summary>
        /// Sets the specific run property revision on the paragraph marker.
        /// </summary>
        /// <param name="tag">Tag for run property.</param>
        /// <returns>This <see cref="Paragraph"/> instance.</returns>
        public Paragraph SetParagraphMarkerRevision(Revision tag)
        {
            this.ParagraphMarkerRevision = tag;
            return this;
        }

        /// <summary>
        /// Clear the revisions of the paragraph marker, paragraph style, paragraph marker style and section style.
        /// </summary>
        /// <returns>This instance with all revisions set to null.</returns>
        public Paragraph ClearAllRevisions()
        {
            // This clears only this paragraph's own revisions; revisions on child content are left
            // in place.
            this.SetParagraphMarkerRevision(null);
            this.Style = this.Style with { Revision = null };
            this.ParagraphMarkerStyle = this.ParagraphMarkerStyle with { Revision = null };
            // SectionStyle may be null, unlike the other two styles, so it is only copied when
            // present.
            this.SectionStyle = this.SectionStyle != null ? this.SectionStyle with { Revision = null } : null;
            return this;
        }

        /// <inheritdoc cref="IRevisionPropagator" />
        DocxContent IRevisionPropagator.SetRevision(Revision tag) => this.SetRevision(tag);

        /// <summary>
        /// Set revision tag on itself and push it down to children if possible.
        /// </summary>
        /// <param name="tag">Revision information.</param>
        /// <returns>This instance with revision set..</returns>
        public Paragraph SetRevision(Revision tag)
        {
            // The paragraph mark takes the tag as well as the children, so the mark of an inserted
            // or deleted paragraph is tracked too.
            this.SetParagraphMarkerRevision(tag);
            foreach (IRevisionPropagator elem in this.Elements<IRevisionPropagator>())
            {
                elem.SetRevision(tag);
            }

            return this;
        }

        /// <inheritdoc />
        public override DocxContent Clone() => new Paragraph(this);

        /// <inheritdoc />
        public override IEnumerable<XElement> ToXElement(
            IModelPartContext part)
        {
            // pPr stays null while there is nothing to write, so a plain paragraph is written with
            // no empty w:pPr element. Each later step creates pPr only when it needs it.
            XElement pPr = null;

            // For ParagraphProperties
            if (!this.Style.IsEmpty)
            {
                pPr = this.Style.ToXElement();
            }

            // For RunProperties under pPr.
            if (!this.ParagraphMarkerStyle.IsEmpty)
            {
                pPr ??= new XElement(XNames.W.pPr);
                XElement paragraphMarkerStyle = this.ParagraphMarkerStyle.ToXElement();
                // InsertInWmlOrder places the element at its schema position among the pPr
                // children, so the order of these steps does not decide the order of the XML.
                pPr.InsertInWmlOrder(paragraphMarkerStyle, XNames.W.CT_PPr);
            }

            // For ParaRPr inside pPr.
            if (this.ParagraphMarkerRevision != null)
            {
                pPr ??= new XElement(XNames.W.pPr);
                // The mark revision goes inside the pPr's rPr; that rPr may already exist from the
                // marker style step, and it is created only when it is missing.
                XElement rPr = pPr.GetOrCreateElementInWmlOrder(XNames.W.rPr, XNames.W.CT_PPr);
                XElement paragraphMarkerRevision = this.ParagraphMarkerRevision.ToXElement();
                // Inside rPr, CT_ParaRPr ordering applies, not CT_PPr, because this rPr is the
                // paragraph mark's run properties.
                rPr.InsertInWmlOrder(paragraphMarkerRevision, XNames.W.CT_ParaRPr);
            }

            // For SectionProperties
            if (this.SectionStyle != null)
            {
                pPr ??= new XElement(XNames.W.pPr);
                XElement sectPr = this.SectionStyle.ToXElement();
                pPr.InsertInWmlOrder(sectPr, XNames.W.CT_PPr);
            }

            // Children are flattened with SelectMany because a child may produce zero or several
            // elements.
            object[] content = this.Elements()
                .SelectMany(e => e.ToXElement(part))
                .ToArray();

            // Each tracking attribute is added only when its value is non-null, so unset numbering
            // and index fields leave no attribute. Attributes come before pPr, which has to be the
            // first child element of w:p.
            XElement xml =
                new XElement(
                    XNames.W.p,
                    Conversions.ToAttributeIfNotNull(DR.previousNumberingValue, this.PreviousNumberingValue),
                    Conversions.ToAttributeIfNotNull(DR.currentNumberingValue, this.CurrentNumberingValue),
                    Conversions.ToAttributeIfNotNull(DR.previousAbstractNumId, this.PreviousAbstractNumId),
                    Conversions.ToAttributeIfNotNull(DR.currentAbstractNumId, this.CurrentAbstractNumId),
                    Conversions.ToAttributeIfNotNull(DR.previousNumPath, this.PreviousNumPath),
                    Conversions.ToAttributeIfNotNull(DR.currentNumPath, this.CurrentNumPath),
                    Conversions.ToAttributeIfNotNull(DR.originalParagraphIndex, this.OriginalParagraphIndex),
                    Conversions.ToAttributeIfNotNull(DR.paragraphIndex, this.CurrentParagraphIndex),
                    Conversions.ToAttributeIfNotNull(DR.revisionParaId, this.RevisionParaId),
                    Conversions.ToAttributeIfNotNull(DR.markRevisionParaId, this.MarkRevisionParaId),
                    pPr,
                    content);

            yield return xml;
        }
    }
}
