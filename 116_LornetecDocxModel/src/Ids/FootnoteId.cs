#nullable enable

namespace Lornetec.Docx.Model.Ids
{
    /// <summary>
    /// Record gives value equality on the text, so equal strings make equal ids.
    /// </summary>
    public sealed record FootnoteId(string Id)
    {
        public static FootnoteId From(string id) => new FootnoteId(id);

        public override string ToString() => Id;
    }
}
