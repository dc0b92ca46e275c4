namespace Lornetec.Docx.Common;

public static class DocxToPdfConversionEngineDtoExtensions
{
    /// <summary>
    /// The engine a setting value asks for; Default asks for none, so the converter picks its own.
    /// The retired Internal engine maps to DocxLayout, which supersedes it.
    /// </summary>
    public static DocxToPdfConversionEngine? ToDocxToPdfConversionEngine(this DocxToPdfConversionEngineDto dto)
    {
        return dto switch
        {
            DocxToPdfConversionEngineDto.Aspose => DocxToPdfConversionEngine.Aspose,
            DocxToPdfConversionEngineDto.Office => DocxToPdfConversionEngine.Office,
#pragma warning disable CS0618
            DocxToPdfConversionEngineDto.Internal => DocxToPdfConversionEngine.DocxLayout,
#pragma warning restore CS0618
            DocxToPdfConversionEngineDto.DocxLayout => DocxToPdfConversionEngine.DocxLayout,
            _ => null
        };
    }
}
