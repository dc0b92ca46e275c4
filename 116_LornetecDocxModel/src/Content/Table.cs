using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    ///     CT_Tbl
    ///     When a table is specified at a specified location within a document, the entire set of rows that make up 
    ///     this table shall be specified. No surface area within the document may exist that is within the bounds 
    ///     of a table, but not specified as part of the table's contents. At a very high level, a table displays a 
    ///     set of rows from left-to-right and a set columns from top-to-bottom.
    /// </summary>
    /// <remarks>(Ecma Office Open XML Part 1 - 2016: 17.4.37)</remarks>
    public partial class Table : DocxContentContainer, IBlockContent
    {
        private readonly TableGrid _grid;
        /// <summary>
        /// The default style is never null, so ToXElement can call Style.ToXElement without a
        /// check. The Style setter does not enforce this; WithStyle does.
        /// </summary>
        private Style<TableProperties> _style = new Style<TableProperties>
        {
            Properties = TableProperties.Empty
        };

        public TableGrid Grid => _grid;

        public Table(IEnumerable<IDocxContent> content, TableGrid grid)
        {
            // Content is added before the grid is set. Add does not see the grid.
            Add(content);
            _grid = grid;
        }

        /// <summary>
        /// Set or Get the <see cref="Style{TProperties}" /> for this Table
        /// </summary>
        public Style<TableProperties> Style
        {
            get => _style;
            set => _style = value;
        }

        /// <summary>
        /// Applies the provided <see cref="Style{TProperties}"/> to the <see cref="Table"/>.
        /// </summary>
        /// <param name="style">The <see cref="Style{TProperties}"/> to apply to the <see cref="Table"/>. If this parameter is null, a default style will be applied.</param>
        /// <returns>The <see cref="Table"/> with the applied style.</returns>
        public Table WithStyle(Style<TableProperties> style)
        {
            // A null style is replaced with an empty-properties style, which keeps the non-null
            // rule that ToXElement depends on.
            Style = style ?? new Style<TableProperties>
            {
                Properties = TableProperties.Empty
            };
            return this;
        }

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            // Children are written in the order style, grid, rows. A null Grid is left out.
            yield return new XElement(XNames.W.tbl,
                Style.ToXElement(),
                Grid?.ToXElement(),
                Elements().SelectMany(e => e.ToXElement(part)).ToArray()
            );
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public override DocxContent Clone() => new Table(this);

        public override DocxContentContainer CloneWithoutChildren()
        {
            // The grid and the style object are shared with the source, not copied. Changing one
            // affects both tables.
            return new Table(Array.Empty<IDocxContent>(), Grid).WithStyle(Style);
        }
    }
}
