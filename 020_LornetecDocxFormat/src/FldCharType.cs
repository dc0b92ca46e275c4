namespace Lornetec.Docx.Format
{
    /// <summary>
    /// The values of w:fldChar/@w:fldCharType (ST_FldCharType), which mark the start of a complex
    /// field, the end of its instructions and the end of its result.
    /// </summary>
    public static class FldCharType
    {
        public const string Begin = "begin";
        public const string Separate = "separate";
        public const string End = "end";
    }
}
