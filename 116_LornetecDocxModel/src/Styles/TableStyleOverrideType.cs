/*
 * Table regions a style can override: whole table, first and last rows and columns, bands, and
 * NeCell through SwCell.
 */
namespace Lornetec.Docx.Model.Styles
{
    public enum TableStyleOverrideType
    {
        WholeTable,
        FirstRow,
        LastRow,
        FirstCol,
        LastCol,
        Band1Vert,
        Band2Vert,
        Band1Horz,
        Band2Horz,
        NeCell,
        NwCell,
        SeCell,
        SwCell
    }
}
