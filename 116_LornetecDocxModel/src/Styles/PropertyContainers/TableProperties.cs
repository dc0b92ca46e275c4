/*
 * Models a table's property set, the w:tblPr element. Ordinary properties are kept by the base
 * container using the type Ordering below. The table style name is held separately in its own
 * field. ToXElement writes the style first and then each ordered property. IsEmpty, PrintMembers
 * and GetHashCode all take the style into account alongside the base contents.
 */
namespace Lornetec.Docx.Model.Styles.PropertyContainers
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Docx.Model.Styles.Properties;
    using Lornetec.Docx.Schema;
    using Lornetec.Xml;

    public sealed partial record TableProperties : StylePropertyContainer<TableProperties>
    {
        /// <summary>
        /// Keeps the properties in this container's ordering; the table style is held apart.
        /// </summary>
        public TableProperties(IEnumerable<StyleProperty> properties, string? tblStyle)
            : base(Ordering, properties)
        {
            this.tblStyle = tblStyle;
        }

        /// <summary>
        /// Type sequence the base container uses to order properties. The table style does not
        /// appear here because it lives in its own field.
        /// </summary>
        private static readonly Ordering Ordering = new()
        {
            typeof(TblPPr),
            typeof(TblOverlap),
            typeof(BidiVisual),
            typeof(TblStyleRowBandSize),
            typeof(TblStyleColBandSize),
            typeof(TblW),
            typeof(TblJustification),
            typeof(TblCellSpacing),
            typeof(TblInd),
            typeof(TblBorders),
            typeof(Shd),
            typeof(TblLayout),
            typeof(TblCellMar),
            typeof(TblLook),
            typeof(TblCaption),
            typeof(TblDescription),
        };

        private readonly string? tblStyle;

        public string? TblStyle => this.tblStyle;

        public new static TableProperties Empty => new(new List<StyleProperty>(), null);

        /// <summary>
        /// A container holding only a style name counts as non-empty, so an element with just
        /// tblStyle is still produced.
        /// </summary>
        public override bool IsEmpty => this.TblStyle is null && !this.Any();

        public override XElement ToXElement()
        {
            XElement element = new(XNames.W.tblPr);

            // The style is added before the other children, so it always precedes TblPPr and the
            // rest.
            if (this.TblStyle is not null)
            {
                element.Add(
                    new XElement(XNames.W.tblStyle, new XAttribute(XNames.W.val, this.TblStyle)));
            }

            element.Add(this.Select(e => e.ToXElement()).ToArray());

            return element;
        }

        protected override bool PrintMembers(System.Text.StringBuilder builder)
        {
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }

            builder.Append("TblStyle = ");
            // The cast selects Append(object), which appends nothing when the style is null.
            builder.Append((object?)this.TblStyle);
            return true;
        }

        /// <summary>
        /// Mixes the base hash with the style hash, so equal property sets with different styles
        /// usually hash differently. A null style contributes 0, and unchecked lets the
        /// multiplication wrap.
        /// </summary>
        public override int GetHashCode() => unchecked((base.GetHashCode() * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(TblStyle));
    }
}
