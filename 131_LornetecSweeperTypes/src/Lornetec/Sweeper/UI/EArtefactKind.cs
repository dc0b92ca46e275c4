/*
 * Four artefact kinds; Original is the default zero value of the enum.
 */
namespace Lornetec.Sweeper.UI
{
    public enum EArtefactKind
    {
        Original,
        Cleaned,
        Converted,
        Bundle,
    }
}
