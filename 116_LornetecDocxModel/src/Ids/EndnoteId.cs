#nullable enable

namespace Lornetec.Docx.Model.Ids
{
    /// <summary>
    /// Record gives value equality on the text, so equal strings make equal ids.
    /// </summary>
    public sealed record EndnoteId(string Id)
    {
        public static EndnoteId From(string id) => new EndnoteId(id);

        public override string ToString() => Id;
    }
}
