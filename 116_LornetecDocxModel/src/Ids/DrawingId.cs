/*
 * Typed wrapper for a drawing id string, built directly or through From.
 */
#nullable enable

namespace Lornetec.Docx.Model.Ids
{
    public sealed record DrawingId(string Id)
    {
        public static DrawingId From(string id) => new DrawingId(id);

        public override string ToString() => Id;
    }
}
