namespace Lornetec.Docx.Redline.Pdf
{
    /// <summary>
    /// How to treat hidden text.
    /// </summary>
    public enum HiddenTextOptions
    {
        /// <summary>
        /// Ignore hidden text.
        /// </summary>
        Ignore,

        /// <summary>
        /// Show hidden text, but with its original formatting.
        /// </summary>
        ShowStyled,

        /// <summary>
        /// Show hidden text with the default formatting.
        /// </summary>
        ShowUnstyled,
    }
}
