namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Stamp typefaces with Helvetica as zero, an order unlike TemplateFont's.
/// </summary>
public enum StampFont
{
    Helvetica = 0,
    Times = 1,
    Courier = 2,
}
