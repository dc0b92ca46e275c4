namespace Lornetec.Docx.Model.Parsers
{
    /// <summary>
    /// The nearest container of an element the parser does not model, which decides what kind of
    /// unhandled content wraps it.
    /// </summary>
    internal enum ContainerTypes
    {
        Paragraph,
        Run,
        TextBox,
    }
}
