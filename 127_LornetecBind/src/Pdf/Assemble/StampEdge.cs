namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// The edge a stamp sits on; default(StampEdge) is Top.
/// </summary>
public enum StampEdge
{
    Top = 0,
    Bottom = 1,
}
