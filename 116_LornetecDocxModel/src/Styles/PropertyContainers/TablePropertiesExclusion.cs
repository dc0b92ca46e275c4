/*
 * Models table property exceptions, the w:tblPrEx element. Its properties are kept in a fixed type
 * order and written as child elements in that order.
 */
namespace Lornetec.Docx.Model.Styles.PropertyContainers
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Docx.Model.Styles.Properties;
    using Lornetec.Docx.Schema;
    using Lornetec.Xml;

    public sealed partial record TablePropertiesExclusion : StylePropertyContainer<TablePropertiesExclusion>
    {
        /// <summary>
        /// Keeps the properties in this container's ordering.
        /// </summary>
        public TablePropertiesExclusion(IEnumerable<StyleProperty> properties)
            : base(Ordering, properties)
        {
        }

        /// <summary>
        /// This sequence matches the TableProperties ordering from TblW through TblLook. It has no
        /// positioning, band-size, caption or description entries.
        /// </summary>
        private static readonly Ordering Ordering = new()
        {
            typeof(TblW),
            typeof(TblJustification),
            typeof(TblCellSpacing),
            typeof(TblInd),
            typeof(TblBorders),
            typeof(Shd),
            typeof(TblLayout),
            typeof(TblCellMar),
            typeof(TblLook),
        };

        public new static TablePropertiesExclusion Empty => new(new List<StyleProperty>());

        /// <summary>
        /// Empty means no properties are held, since there is no separate style field here.
        /// </summary>
        public override bool IsEmpty => !this.Any();

        public override XElement ToXElement()
        {
            XElement element = new(XNames.W.tblPrEx);

            // An empty container still yields a bare tblPrEx element. Callers check IsEmpty to
            // skip it.
            element.Add(this.Select(e => e.ToXElement()).ToArray());

            return element;
        }
    }
}
