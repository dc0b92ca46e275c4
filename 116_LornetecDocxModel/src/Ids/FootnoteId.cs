#nullable enable

using System.Globalization;

namespace Lornetec.Docx.Model.Ids
{
    /// <summary>
    /// The numeric w:id of a footnote; record gives value equality, so equal numbers make equal
    /// ids, and the part hands out the next free id as one past the highest.
    /// </summary>
    public sealed record FootnoteId(int Id)
    {
        public static FootnoteId From(int id) => new FootnoteId(id);

        public override string ToString() => Id.ToString(CultureInfo.InvariantCulture);
    }
}
