using Lornetec.Xml;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Format;

namespace Lornetec.Docx.Compare.Tables;

/// <summary>
/// The grid (<c>tblGrid</c>) structure for a <see cref="RevisionTable"/>.
/// </summary>
/// <see cref="https://wmlguide.azurewebsites.net/wml_reference/WordprocessingML/telements/tblGrid/index.html"/>
internal sealed record RevisionTableGrid
{
    /// <summary>
    /// An immutable sequence of grid columns (<c>gridCol</c>) defining the exact width of each grid column in the associated table.
    /// </summary>
    /// <remarks>
    /// The sum of all grid columns' widths is either the total width of the containing <see cref="RevisionTable"/> or
    /// a dimension around that of the table's contents.
    /// </remarks>
    public XElement Grid { get; init; }

    /// <summary>
    /// Indicates whether this grid, and the resulting table, has its dimensions fixed to the containing page's dimensions.
    /// </summary>
    public bool FittedToPage { get; init; }

    /// <summary>
    /// Returns a new <c>RevisionTableGrid</c> with the specified initialization parameters.
    /// </summary>
    public RevisionTableGrid(XElement Grid, bool FittedToPage)
    {        
        // Record equality and hashing use Grid and FittedToPage, so whether two grids with the
        // same columns compare equal depends on how XElement defines Equals.
        this.Grid = Grid;
        this.FittedToPage = FittedToPage;
    }

    /// <summary>
    /// Splits this <c>RevisionTableGrid</c> into its initialization parameters.
    /// </summary>
    public void Deconstruct(out XElement Grid, out bool FittedToPage)
    {
        // Outputs follow the constructor's parameter order, so deconstructing a grid and passing
        // the parts back to the constructor rebuilds an equal record. Keep both signatures in the
        // same order.
        Grid = this.Grid;
        FittedToPage = this.FittedToPage;
    }
}
