namespace Lornetec.Utilities.NetStandard.Text
{
    /// <summary>
    /// One piece of a parsed <see cref="TokenTemplate"/>: plain text, or a <c>{id}</c> placeholder.
    /// </summary>
    public abstract record TemplateSegment
    {
        public sealed record Literal(string Text) : TemplateSegment;

        public sealed record Token(string Id) : TemplateSegment;
    }
}
