/*
 * Holds the state shared through one change-list run. The Shader is built over the same
 * TokenProvenance it exposes, so shading reads the provenance that token processing records.
 */
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.ChangeList.Provenance;
using Lornetec.Docx.Model;

namespace Lornetec.Docx.ChangeList;

internal sealed class ChangeListState
{
    public TokenIdManager TokenIdManager { get; }
    public TokenProvenance Provenance { get; }

    public Shader Shader { get; }
    public DocxModel ColourisedDocument { get; }

    public NumberingSectionsState NumberingSectionsState { get; }

    public ChangeListState(DocxModel document)
    {
        TokenIdManager = new TokenIdManager();
        Provenance = new TokenProvenance();
        // Colouring is applied to this clone rather than to the caller's document instance.
        ColourisedDocument = document.Clone();
        Shader = new Shader(Provenance);

        NumberingSectionsState = new NumberingSectionsState();
    }
}
