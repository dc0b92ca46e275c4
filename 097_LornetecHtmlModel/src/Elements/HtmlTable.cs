/*
 * Table element whose change state comes from its rows: a change type shared by all rows becomes
 * the table's, and cascading deletion or insertion is passed to each row.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Model.Elements;

[HtmlTag("table")]
public sealed class HtmlTable : HtmlContainer, IBlockContent, IRevisable
{
    internal HtmlTable(Attributes attributes)
        : base(attributes) { }

    #region IRevisable Implementation

    public IEnumerable<HtmlTableRow> Rows => this.Elements<HtmlTableRow>();

    public ChangeType ChangeType
    {
        get
        {
            var firstRow = Rows.FirstOrDefault();
            var changeType = firstRow?.ChangeType;
            // An empty table or rows with mixed types report Match; rows Inserted and Inserted
            // give Inserted, but Inserted and Deleted give Match.
            if (changeType is null || !Rows.All(c => c.ChangeType == changeType))
            {
                return ChangeType.Match;
            }
            return changeType.Value;
        }
    }

    public void SetMatched()
    {
    }

#pragma warning disable S2292 // Trivial properties should be auto-implemented

    public void SetDeleted()
    {
        // Note: changes are cascaded afterwards by the change optimizer
    }

    public void SetDeletedCascading()
        => Rows.ForEach(c => c.SetDeletedCascading());

    public void SetInserted()
    {
        // Note: changes are cascaded afterwards by the change optimizer
    }

    public void SetInsertedCascading()
        => Rows.ForEach(c => c.SetInsertedCascading());

#pragma warning restore S2292 // Trivial properties should be auto-implemented

    #endregion
}
