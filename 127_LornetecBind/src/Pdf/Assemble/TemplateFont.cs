namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Template typefaces with Times as zero, an order that differs from StampFont.
/// </summary>
public enum TemplateFont
{
    Times = 0,
    Helvetica = 1,
    Courier = 2,
}
