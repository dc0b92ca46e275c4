/*
 * Table row whose revision state is derived from its cells rather than stored. The cascading
 * setters forward to every cell, while the single-level setters leave the row and its cells
 * unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("tr")]
    public sealed class HtmlTableRow : HtmlContainer, IRevisable
    {
        internal HtmlTableRow(Attributes attributes) : base(attributes) { }

        public IEnumerable<HtmlTableCell> Cells => Elements<HtmlTableCell>();

        public ChangeType ChangeType
        {
            get
            {
                // The row reports a change type only when every cell shares it. For example, cells
                // all Insert give Insert, while a mix of Insert and Delete, or a row with no
                // cells, gives Match.
                var changeType = Cells.FirstOrDefault()?.ChangeType;

                return changeType.HasValue && Cells.All(c => c.ChangeType == changeType)
                    ? changeType.Value
                    : ChangeType.Match;
            }
        }

        public void SetMatched()
        {
        }

        public void SetDeleted()
        {
        }
        
        public void SetDeletedCascading()
        {
            Cells.ForEach(c => c.SetDeletedCascading());
        }

        public void SetInserted()
        {
        }
        
        public void SetInsertedCascading()
        {
            Cells.ForEach(c => c.SetInsertedCascading());
        }
    }
}
