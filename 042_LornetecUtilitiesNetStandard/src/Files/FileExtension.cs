namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>
    /// Known file extensions. Upper-case, lower-case and descriptive spellings that callers use
    /// (PDF, pdf, Excel, WordDocx ...) are aliases of the same value, so they compare equal.
    /// <see cref="None"/> means the name has no extension, <see cref="Unknown"/> one that is not listed.
    /// </summary>
    public enum FileExtension
    {
        None = 0,
        Unknown,

        Docx,
        Doc,
        Docm,
        Dot,
        Dotx,
        Rtf,
        Odt,
        Txt,
        AsciiDoc,

        Pdf,

        Xlsx,
        Xls,
        Xlsm,
        Xlsb,
        Xltx,
        Csv,
        Xml,

        Pptx,
        Ppt,
        Pptm,
        Ppsx,
        Potx,

        Html,
        Htm,
        XHtml,
        Mht,
        Mhtml,

        Json,
        Zip,

        Jpg,
        Jpeg,
        Png,
        Gif,
        Bmp,
        Tif,
        Tiff,
        Webp,
        Jpx,
        Emf,
        Wmf,
        Vml,
        UdifJpg,
        UdifJpeg,

        LORNETEC,
        sbb,
        Markdown,

        // Aliases: same values as the canonical members above.
        docx = Docx,
        DOCX = Docx,
        WordDocx = Docx,
        DOC = Doc,
        txt = Txt,
        TXT = Txt,
        pdf = Pdf,
        PDF = Pdf,
        xlsx = Xlsx,
        XLSX = Xlsx,
        Excel = Xlsx,
        ExcelXlsx = Xlsx,
        XLS = Xls,
        Excel_Legacy = Xls,
        Excel_Macro_Enabled = Xlsm,
        pptx = Pptx,
        PPTX = Pptx,
        PowerPoint = Pptx,
        PowerPointPptx = Pptx,
        PPT = Ppt,
        PowerPoint_Legacy = Ppt,
        PowerPoint_Macro_Enabled = Pptm,
        HTML = Html,
        HtmlFile = Htm,
        ZIP = Zip,
        ZipAi = Zip,
        JPEG = Jpeg,
        PNG = Png,
        GIF = Gif,
        BMP = Bmp,
        TIFF = Tiff,
        TIFF_FAX = Tif,
        WEBP = Webp,
    }
}
