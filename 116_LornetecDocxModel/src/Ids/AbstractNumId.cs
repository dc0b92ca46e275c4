/*
 * Typed wrapper for an abstract numbering id string; record equality compares the string.
 */
#nullable enable

namespace Lornetec.Docx.Model.Ids
{
    public sealed record AbstractNumId(string Id)
    {
        public static AbstractNumId From(string id) => new AbstractNumId(id);

        public override string ToString() => Id;
    }
}
