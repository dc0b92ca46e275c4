namespace Lornetec.CompareRunner
{
    /// <summary>
    /// Controls how the application handles situations when we should run OCR, but OCR is disabled
    /// </summary>
    public enum OcrUiOption
    {
        /// <summary>
        /// OCR will automatically run only if needed, but not if it was disabled.
        /// </summary>
        Auto,

        /// <summary>
        /// OCR will always run, even if it wasn't needed.
        /// </summary>
        Yes,

        /// <summary>
        /// OCR will never run.
        /// </summary>
        No,

        /// <summary>
        /// OCR will always run, even if it wasn't needed, but users will be asked for confirmation.
        /// </summary>
        Ask
    }
}
