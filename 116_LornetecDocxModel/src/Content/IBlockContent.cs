namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Content that may stand at block level: in a body, a table cell, a note, a header or footer.
    /// </summary>
    public interface IBlockContent : IDocxContent
    {
    }
}
