/*
 * Base record for inline content, carrying optional revision and bidi-scope data.
 */
namespace Lornetec.Docx.Layout.Model;

public abstract record Inline : Node
{
    public RevisionMarker? Revision { get; init; }

    public BidiScope? BidiScope { get; init; }
}
